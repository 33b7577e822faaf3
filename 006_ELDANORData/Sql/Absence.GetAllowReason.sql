-- A row when the absence settings on one of the user's templates let students give an absence reason.
Select Top 1 AbsenceSettings.ID
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join AbsenceSettings On (AbsenceSettings.ID = ConfigurationTable.Absence_ID)
Where
(Students.StudieNr = @username)
And (AbsenceSettings.AllowStudentsReason = 'True')
