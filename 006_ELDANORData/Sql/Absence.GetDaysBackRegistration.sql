-- How many days back the user may register absence (the largest DaysBack of the absence settings on the user's templates).
-- No row: the user has no absence settings.
Select Top 1 AbsenceSettings.DaysBack
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join AbsenceSettings On (AbsenceSettings.ID = ConfigurationTable.Absence_ID)
Where
(Students.StudieNr = @username)
Order By AbsenceSettings.DaysBack Desc
