-- The start date of the student's current school course (Students.ELEV_I_SKOLEFORLOB_StartDato, dd-MM-yyyy or a date).
Select Top 1 Convert(DateTime, ELEV_I_SKOLEFORLOB_StartDato, 105) As ELEV_I_SKOLEFORLOB_StartDato
From Students
Where
(StudieNr = @username)
And (UserTypes_ID = 1)
And (IsNull(ELEV_I_SKOLEFORLOB_StartDato, '') <> '')
Order By Convert(DateTime, ELEV_I_SKOLEFORLOB_StartDato, 105) Desc
