-- The user's grades (matched on the user's CPR), newest first.
Select Grades.DueDate
, Grades.Grades_ID
, Grades.GradesAdminServers_ID
, Grades.EducationNumber
, Grades.EducationDescription
, Grades.EducationShortDescription
, Grades.Course
, Grades.CourseLevel
, IsNull(Grades.CourseDescription, '') As CourseDescription
, IsNull(Grades.CourseShortDescription, '') As CourseShortDescription
, IsNull(Grades.CourseDescriptionUS, '') As CourseDescriptionUS
, IsNull(Grades.CourseShortDescriptionUS, '') As CourseShortDescriptionUS
, Grades.GradeValue
, IsNull(Grades.GradeValueDescription, '') As GradeValueDescription
, IsNull(Grades.GradeValueDescriptionUS, '') As GradeValueDescriptionUS
, Grades.GradeScale
, Grades.GradeScaleDescription
, Grades.GradeScaleShortDescription
, Grades.GradeType
, Grades.GradeTypeDescription
, Grades.GradeTypeShortDescription
, Grades.Evaluation
, Grades.EvaluationForm
, Grades.EvaluationFormDescription
, Grades.EvaluationFormShortDescription
, Grades.Comment
, Grades.ECTS
From Grades
Where
(Grades.SSN In (Select CPR From Students Where (StudieNr = @username) And (IsNull(CPR, '') <> '')))
Order By Grades.DueDate Desc, Grades.Course
