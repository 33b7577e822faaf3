-- The user's news, newest first: the items downloaded from the news feeds on the user's templates (within each feed's DaysBack)
-- and the news written in ELDANOR (AppNews) that are published now.
Select RSSFeedsItems.ID
, RSSFeedsItems.Title
, IsNull(RSSFeedsItems.Description, '') As Description
, IsNull(RSSFeedsItems.Link, '') As Link
, IsNull(RSSFeedsItems.ImageURL, '') As ImageURL
, IsNull(RSSFeedsItems.LargePictureURL, '') As LargePictureURL
, Convert(bit, 'False') As ELDANORAppNews
, RSSFeedsItems.PublishDate As PublishStartDate
, Convert(DateTime, Null) As PublishEndDate
From RSSFeedsItems
Join RSSFeedsDownloads On (RSSFeedsDownloads.ID = RSSFeedsItems.RSSFeedsDownloads_ID)
Where
(RSSFeedsItems.RSSFeedsDownloads_ID In (
	Select RSSFeedsDownloads_Xref_ConfigurationTable.RSSFeedsDownloads_ID
	From Students
	Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
	Join RSSFeedsDownloads_Xref_ConfigurationTable On (RSSFeedsDownloads_Xref_ConfigurationTable.ConfigurationTable_ID = ConfigurationTable.ID)
	Where (Students.StudieNr = @username)
))
And (RSSFeedsItems.PublishDate >= DateAdd(Day, -Convert(int, IsNull(RSSFeedsDownloads.DaysBack, 0)), Convert(Date, GetDate())))

Union All

Select AppNews.ID
, AppNews.Title
, IsNull(AppNews.Description, '') As Description
, IsNull(AppNews.Link, '') As Link
, '' As ImageURL
, '' As LargePictureURL
, Convert(bit, 'True') As ELDANORAppNews
, AppNews.PublishStartDate
, AppNews.PublishEndDate
From AppNews
Where
(AppNews.PublishStartDate <= GetDate())
And ((AppNews.PublishEndDate Is Null) Or (AppNews.PublishEndDate >= GetDate()))

Order By PublishStartDate Desc
