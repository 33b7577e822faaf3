-- The app menu entries (App.MenuType values) set up on the user's templates, in their order.
-- No rows: the caller shows the entries the licence allows.
Select Students.UserTypes_ID, AppMenuOrder.AppMenus_ID, AppMenuOrder.SortOrder
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join AppMenuOrder On (AppMenuOrder.ConfigurationTable_ID = ConfigurationTable.ID)
Where
(Students.StudieNr = @username)
Order By AppMenuOrder.SortOrder, AppMenuOrder.AppMenus_ID
