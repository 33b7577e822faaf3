-- The user's types, each with the app menu entries (App.MenuType values) set up on the user's template, in their order.
-- No menu entries (AppMenus_ID Null): the caller shows the entries that the licence and the user's types allow.
Select Students.UserTypes_ID, AppMenuOrder.AppMenus_ID, AppMenuOrder.SortOrder
From Students
Left Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Left Join AppMenuOrder On (AppMenuOrder.ConfigurationTable_ID = ConfigurationTable.ID)
Where
(Students.StudieNr = @username)
Order By AppMenuOrder.SortOrder, AppMenuOrder.AppMenus_ID
