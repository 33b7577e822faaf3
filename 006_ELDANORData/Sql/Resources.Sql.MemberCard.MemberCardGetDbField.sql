-- The card settings on the user's template: 0 the Students column shown as user name (empty: the login),
-- 1 whether the card id label is shown, 2 the Students column that holds the card id (empty: Students.CardID).
Select Top 1 AppCardStudentSettings.UsernameField, AppCardStudentSettings.ShowCardId, AppCardStudentSettings.CardIdField
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join AppCardStudentSettings On (ConfigurationTable.AppCardStudentSettings_ID = AppCardStudentSettings.ID)
Where
(Students.StudieNr = @username)
