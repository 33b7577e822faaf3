-- SMS alert templates of location @locationSettingsId.
Select ID As SmsTemplateId, Description, TemplateText, LocationSettings_ID
From SMSTemplates
Where
(LocationSettings_ID = @locationSettingsId)
Order By Description
