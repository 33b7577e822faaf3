-- SMS alert templates (the SMS templates that belong to a location).
Select ID As SmsTemplateId, Description, TemplateText, LocationSettings_ID
From SMSTemplates
Where
(LocationSettings_ID Is Not Null)
Order By Description
