-- The user's contact and personal data, one row per Students row (primary template first); the caller takes each value from the first row that has it.
Select Students.MobilePhone
, Students.PrivateMobilePhone
, Students.PhoneNumber
, Students.WorkPhoneNumber
, Students.WorkMobilePhone
, Students.PrivateMail
, Students.WorkMail
, Students.OtherInfo
, Students.Fornavne As FirstName
, Students.Efternavn As LastName
, Students.Adresse As Address
, Students.Sted As Place
, Students.PostNummer As ZipCode
, Students.City
, Try_Convert(DateTime, Students.StartDato, 105) As StartDate
, Try_Convert(DateTime, Students.SlutDato, 105) As EndDate
, Students.SchoolCommunityHomeRoomNumber
, Try_Convert(DateTime, Students.SchoolCommunityHomeStartDate, 105) As SchoolCommunityHomeStartDate
, Try_Convert(DateTime, Students.SchoolCommunityHomeEndDate, 105) As SchoolCommunityHomeEndDate
, Students.BirthDay
, Students.NeverReceiveSMS
, Students.PicturePrivacySetting
, Students.UniLogin
, Students.EmployeeDegree
, Students.DepartmentName
, Students.CardID As CardId
, Students.Internship_CategoryCode
From Students
Where
(Students.StudieNr = @username)
Order By (Case When Students.PrimaryTemplateNumber = Students.TemplateNumber Then 0 Else 1 End)
