-- SMS alerts sent today from the web site @eldanorWebGeneralSettingsId (one row per alert, not per receiver).
Select Distinct SendFromUserName As SendFromUsername, WhenSubmitted, Message
From SMS
Where
(ELDANORWebGeneralSettings_ID = @eldanorWebGeneralSettingsId)
And (WhenSubmitted >= Convert(Date, GetDate()))
Order By WhenSubmitted Desc
