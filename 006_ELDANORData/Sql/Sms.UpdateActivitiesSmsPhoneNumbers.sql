-- Remembers the user's choices "send a copy to my phone" and "allow reply" for SMS sent to activities.
Update ActivitiesSMSPhoneNumbers Set SendCopyToMyPhone = @sendCopyToMyPhone, AllowReplyToSms = @allowReplyToSms
Where UserName = @username

If @@ROWCOUNT = 0
    Insert Into ActivitiesSMSPhoneNumbers (UserName, PhoneNumber, Email, NeverReceiveSMS, SendCopyToMyPhone, AllowReplyToSms)
    Values (@username, '', '', 'False', @sendCopyToMyPhone, @allowReplyToSms)
