-- Logs a follow-up message (mail or CSV) sent about a student; read back as the last message in StudentAbsencePrDayForFollowup.
Insert Into Absence_FollowUpLog (SLI_ID, Message, EmailSubject, IsEmail, IsCSV, CreatedDate, MessageFrom, MessageTo, CreatedByID)
Values (@SLI_ID, @message, @emailSubject, @isEmail, @IsCSV, @createdDate, @messageFrom, @messageTo, @createdByID)
