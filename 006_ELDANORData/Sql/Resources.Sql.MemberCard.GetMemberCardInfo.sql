-- Card data of the user, one row per Students row; the caller takes the name, birthday and card id from the first row that has them
-- and the expiry date from the last row (rows ordered by end date).
Select Students.Fornavne As FirstName
, Students.Efternavn As LastName
, IsNull(Try_Convert(DateTime, Students.Current_Education_EndDate, 105), Try_Convert(DateTime, Students.SlutDato, 105)) As EndDate
, Try_Convert(DateTime, Students.SchoolCommunityHomeStartDate, 105) As SchoolCommunityHomeStartDate
, Try_Convert(DateTime, Students.SchoolCommunityHomeEndDate, 105) As SchoolCommunityHomeEndDate
, Try_Convert(DateTime, Students.BirthDay, 105) As BirthDay
, IsNull(Students.CardID, '') As CardId
From Students
Where
(Students.StudieNr = @username)
Order By IsNull(Try_Convert(DateTime, Students.Current_Education_EndDate, 105), Try_Convert(DateTime, Students.SlutDato, 105))
