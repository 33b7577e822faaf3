-- Books lent to the user (BOSS lending data, matched on the user's CPR).
Select BOSS_Books.Title
, IsNull(BOSS_Books.SubTitle, '') As SubTitle
, IsNull(BOSS_Books.Author, '') As Author
, IsNull(BOSS_Books.Edition, '') As Edition
, IsNull(BOSS_Books.Publisher, '') As Publisher
, IsNull(BOSS_Lendings.ISBN, BOSS_Books.ISBN) As ISBN
, IsNull(BOSS_Lendings.Recalled, 'False') As Recalled
, IsNull(BOSS_Lendings.Price, 0) As Price
From BOSS_Lendings
Join BOSS_Books On (BOSS_Books.BookID = BOSS_Lendings.BookID)
Where
(BOSS_Lendings.SSN In (Select CPR From Students Where (StudieNr = @username) And (IsNull(CPR, '') <> '')))
Order By BOSS_Books.Title
