-- The IT rules (an ActivitiesWebMergeLists entry, MergeLetterEntryType.ITRule = 1) on the user's template.
Select Top 1 ActivitiesWebMergeLists.Description, ActivitiesWebMergeLists.HTMLCode, ActivitiesWebMergeLists.HTMLCodeDK
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join ActivitiesWebMergeLists On (ActivitiesWebMergeLists.ID = ConfigurationTable.ITRule_ID)
Where
(Students.StudieNr = @username)
And (Students.UserDomain = @domain)
And (ActivitiesWebMergeLists.EntryType = 1)
