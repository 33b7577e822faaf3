-- A note (NoteType.Teacher = 0) on one lesson of a student.
Insert Into Absence_Notes (owner, ownerdomain, SLI_ID, note, notedate, createtime, notetype, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID)
Values (@noteOwner, @noteOwnerDomain, @sliId, @noteMessage, @notedate, @createtime, 0, @timetableId, @adminServerId)
