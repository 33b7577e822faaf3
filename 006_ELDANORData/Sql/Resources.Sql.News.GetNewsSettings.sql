-- The news feeds set up on the user's templates.
Select Distinct RSSFeedsDownloads.ID As RSSFeedsDownloads_ID
, RSSFeedsDownloads.FeedURL
, RSSFeedsDownloads.Description
, RSSFeedsDownloads.DaysBack
, RSSFeedsDownloads.AccessToken
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join RSSFeedsDownloads_Xref_ConfigurationTable On (RSSFeedsDownloads_Xref_ConfigurationTable.ConfigurationTable_ID = ConfigurationTable.ID)
Join RSSFeedsDownloads On (RSSFeedsDownloads.ID = RSSFeedsDownloads_Xref_ConfigurationTable.RSSFeedsDownloads_ID)
Where
(Students.StudieNr = @username)
