-- The user information settings of web site @websiteId: the rules for phone numbers and whether the app selfie is on.
Select Top 1 ELDANORWebGeneralSettings.SMSAllowInternationalNumber
, ELDANORWebGeneralSettings.SmsMinInternationalNumberLength
, ELDANORWebGeneralSettings.SmsMaxInternationalNumberLength
, ELDANORWebGeneralSettings.SmsMinNationalNumberLength
, ELDANORWebGeneralSettings.SmsMaxNationalNumberLength
, IsNull(AppSettings.UserinfoAppSelfieEnabled, 'False') As UserinfoAppSelfieEnabled
From ELDANORWebGeneralSettings
Left Join AppSettings On (AppSettings.ID = ELDANORWebGeneralSettings.AppSettings_ID)
Where
(ELDANORWebGeneralSettings.ID = @websiteId)
