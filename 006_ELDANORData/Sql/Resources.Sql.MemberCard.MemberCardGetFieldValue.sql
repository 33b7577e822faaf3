-- The first non-empty value of Students column {0} (filled in by string.Format) for the user.
Select Top 1 {0}
From Students
Where
({0} Is Not Null)
And ({0} <> '')
And (StudieNr = @username)
Order By {0}
