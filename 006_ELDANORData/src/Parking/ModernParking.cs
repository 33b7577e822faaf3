/*
 * Reads and changes a student's parking registrations through the one SqlConnection given to the
 * constructor. GetParkingPlaces and GetParkingPlates are plain queries. CreateLicensePlate and
 * DeleteLicensePlate first check the database, then pass the work to API.Parking along with
 * connection settings found through GetConnectionSettings from the place's admin server. No method
 * opens or closes the connection, so the caller must open it before any call.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ELDANOR.Common;
using ELDANOR.Data.Models.Parking;
using ELDANOR.API;

namespace ELDANOR.Data.Controllers.Parking
{
	public class ModernParking
	{
		/// <summary>
		/// Shared by every command in this class; the caller owns it and controls its lifetime.
		/// </summary>
		private readonly SqlConnection connection;

		public ModernParking(SqlConnection connection)
		{
			this.connection = connection;
		}

		/// <summary>
		/// Follows the student's template number through ConfigurationTable and ParkingSettings to
		/// the places cross-referenced to those settings. A student whose AllowParking is not
		/// 'True' gets an empty list. DISTINCT keeps one row per place when several settings rows
		/// lead to the same place.
		/// </summary>
		public async Task<List<ParkingPlace>> GetParkingPlaces(int sliId)
		{
			var parkingPlaces = new List<ParkingPlace>();

			SqlCommand command = connection.CreateCommand();
			command.CommandText = @"
--declare @sliId as int = 10004

SELECT DISTINCT
	ParkingPlaces.ID,
	ParkingPlaces.Description,
	ParkingPlaces.MaxLicensePlates,
	ParkingPlaces.ExternalParkingPlaceID,
	ParkingAdminServers.SystemType
FROM ParkingSettings
JOIN ConfigurationTable ON ConfigurationTable.ParkingSettings_ID = ParkingSettings.ID
JOIN Students ON Students.TemplateNumber = ConfigurationTable.Number
JOIN ParkingSettings_Xref_ParkingPlaces ON ParkingSettings_Xref_ParkingPlaces.ParkingSettings_ID = ParkingSettings.ID
JOIN ParkingPlaces ON ParkingPlaces.ID = ParkingSettings_Xref_ParkingPlaces.ParkingPlaces_ID
JOIN ParkingAdminServers on ParkingAdminServers.ID = ParkingPlaces.ParkingAdminServers_ID
Where
(Students.AllowParking = 'True')
AND (Students.SLI_ID = @sliId)
";
			command.Parameters.Add(new SqlParameter("sliId", sliId));
			var reader = await command.ExecuteReaderAsync();

			while (reader.Read())
			{
				// A NULL ExternalParkingPlaceID is turned into an empty string. The other columns
				// are cast directly.
				parkingPlaces.Add(new ParkingPlace()
				{
					ID = (int)reader["ID"],
					System = (Common.Parking)(int)reader["SystemType"],
					Description = (string)reader["Description"],
					MaxLicensePlates = (int)reader["MaxLicensePlates"],
					ExternalParkingPlaceID = reader["ExternalParkingPlaceID"] == DBNull.Value ? "" : reader["ExternalParkingPlaceID"].ToString(),
				});
			}
			reader.Close();

			return parkingPlaces;
		}

		public async Task<List<ParkingPlate>> GetParkingPlates(int sliId, int? placeId = null)
		{
			var Plates = new List<ParkingPlate>();
			SqlCommand command = connection.CreateCommand();
			command.CommandText = @"
--declare @sliId as int = 10004
--declare @placeId as int = 1

SELECT Parking_Users.ID, Parking_Users.RegNo, Parking_Users.WhenCreated, Parking_Users.WhenUpdated
, Parking_Users.NeedToBeUpdated
, Parking_Users.UserIDFromParkingSystem
, ParkingAdminServers.SystemType
, ParkingPlaces.ID As ParkingPlacesID, ParkingPlaces.Description As ParkingPlaceDescription
FROM Parking_Users
JOIN ParkingPlaces ON ParkingPlaces.ID = Parking_Users.ParkingPlaces_ID
JOIN ParkingAdminServers on ParkingAdminServers.ID = ParkingPlaces.ParkingAdminServers_ID
WHERE
Parking_Users.SLI_ID = @sliId
" + (placeId.HasValue ? "AND ParkingPlaces.ID = @placeId" : "") + @"
";
			command.Parameters.Add(new SqlParameter("sliId", sliId));
			// The parameter is added only when the clause was appended above, so the SQL text and
			// the parameters stay in step.
			if (placeId != null)
			{
				command.Parameters.Add(new SqlParameter("placeId", placeId));
			}
			var reader = await command.ExecuteReaderAsync();

			while (reader.Read())
			{
				// ID and LicensePlateId both receive Parking_Users.ID, and PlaceId and PlaceID
				// both receive the place ID. The "as DateTime?" reads turn a NULL timestamp into
				// null instead of throwing.
				Plates.Add(new ParkingPlate()
				{
					ID = (int)reader["ID"],
					LicensePlateId = (int)reader["ID"],
					LicensePlate = reader["RegNo"].ToString(),
					WhenCreated = reader["WhenCreated"] as DateTime?,
					WhenUpdated = reader["WhenUpdated"] as DateTime?,
					NeedToBeUpdated = (bool)reader["NeedToBeUpdated"],
					ParkingPlaceDescription = reader["ParkingPlaceDescription"].ToString(),
					PlaceId = (int)reader["ParkingPlacesID"],
					PlaceID = (int)reader["ParkingPlacesID"],
					ExternalParkingPlaceID = reader["UserIDFromParkingSystem"].ToString(),
					System = (Common.Parking)reader["SystemType"],

				});
			}
			reader.Close();
			return Plates;
		}

		/// <summary>
		/// Gets the student's StudieNr as the user name, but only if the requested place is linked
		/// to the student's parking settings. It then registers the plate in the parking system
		/// under that name, with the validity starting now.
		/// </summary>
		public async Task CreateLicensePlate(bool Encryption, byte[] SaltBytes, int sliId, ParkingPlate command)
		{
			var commandText = @"
Select Top 1 Students.StudieNr As UserName
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join ParkingSettings On (ConfigurationTable.ParkingSettings_ID = ParkingSettings.ID)
Join ParkingSettings_Xref_ParkingPlaces On (ParkingSettings_Xref_ParkingPlaces.ParkingSettings_ID = ParkingSettings.ID)
Join ParkingPlaces On (ParkingPlaces.ID = ParkingSettings_Xref_ParkingPlaces.ParkingPlaces_ID)

Where 
(ConfigurationTable.ParkingSettings_ID Is Not Null)
And (Students.SLI_ID Is Not Null)
And (Students.SLI_ID = @SLI_ID)
And (ParkingPlaces.ID = @PlaceID)
";

			SqlCommand sqlCommand = connection.CreateCommand();
			sqlCommand.CommandText = commandText;
			sqlCommand.Parameters.Add(new SqlParameter("SLI_ID", sliId));
			sqlCommand.Parameters.Add(new SqlParameter("PlaceID", command.PlaceID));
			var reader = sqlCommand.ExecuteReader();

			// No matching row means the place is not available to this student, so the method
			// stops with NotFound and registers nothing.
			if (!reader.HasRows)
			{
				reader.Close();
				throw new ELDANORException(ELDANORExceptionCode.NotFound);
			}

			reader.Read();

			string username = reader["UserName"].ToString();
			// The reader is closed before GetConnectionSettings runs its own command on the same
			// connection.
			reader.Close();

			ParkingConnectionSettings parkingConnectionSettings = await GetConnectionSettings(Encryption, SaltBytes, command.PlaceID);

			await API.Parking.CreateUser(new Registration()
			{
				SLI_ID = sliId,
				Plates = new List<string>() { command.LicensePlate },
				SystemType = parkingConnectionSettings.SystemType,
				Name = username,
				ParkingAdminServers_ID = parkingConnectionSettings.ID,
				ParkingPlaces_ID = command.PlaceID,
				ExternalParkingPlaceID = command.ExternalParkingPlaceID,
				ValidFrom = DateTime.Now,
				Email = command.Mail,
			}, parkingConnectionSettings, connection, Common.ELDANORPrograms.ParkingAdmin);
		}

		/// <summary>
		/// The plate must match both the student's SLI_ID and the given plate ID; otherwise
		/// NotFound is thrown. A row that was never synced to the external system
		/// (UserIDFromParkingSystem is NULL) is only removed from the database. Otherwise the
		/// external user is deleted using the stored ID, plate and place.
		/// </summary>
		public async Task DeleteLicensePlate(bool Encryption, byte[] SaltBytes, int sliId, ParkingPlate command)
		{
			#region Check database

			var commandText = @"
--declare @sliId as integer = 10004
--declare @plateId as integer = 120

select ID, RegNo, ParkingPlaces_ID, UserIDFromParkingSystem
From Parking_Users
Where
SLI_ID = @sliId
And ID = @plateId
";

			SqlCommand sqlCommand = connection.CreateCommand();
			sqlCommand.CommandText = commandText;
			sqlCommand.Parameters.Add(new SqlParameter("sliId", sliId));
			sqlCommand.Parameters.Add(new SqlParameter("plateId", command.ID));
			var ds = SqlHandler.FillDataSet(sqlCommand);

			if (ds.Tables[0].Rows.Count == 0)
			{
				throw new ELDANORException("Parking registration not found", ELDANORExceptionCode.NotFound);
			}

			DataRow record = ds.Tables[0].Rows[0];

			#endregion


			// Settings are resolved from the caller's PlaceID, not from the ParkingPlaces_ID
			// stored on the row.
			ParkingConnectionSettings parkingConnectionSettings = await GetConnectionSettings(Encryption, SaltBytes, command.PlaceID);
			if (record["UserIDFromParkingSystem"] == DBNull.Value)
			{
				await API.Parking.DeleteUserFromDB((int)record["ID"], connection, Common.ELDANORPrograms.ParkingAdmin);
				return;
			}

			await API.Parking.DeleteUser(new Registration()
			{
				SLI_ID = sliId,
				Parking_Users_ID = (int)record["ID"],
				Plates = new List<string>() { (string)record["RegNo"] },
				UserIDFromParkingSystem = record["UserIDFromParkingSystem"].ToString(),
				ParkingPlaces_ID = (int)record["ParkingPlaces_ID"],
				SystemType = parkingConnectionSettings.SystemType,
			}, parkingConnectionSettings, connection, Common.ELDANORPrograms.ParkingAdmin);
		}

		/// <summary>
		/// Works in two steps. It first finds the place's ParkingAdminServers_ID, then asks
		/// API.Parking for that server's settings, passing Encryption and SaltBytes through
		/// unchanged. It reads only the first row, so the place must exist.
		/// </summary>
		private async Task<ParkingConnectionSettings> GetConnectionSettings (bool Encryption, byte[] SaltBytes, int placeId)
		{
			var commandText = @"Select ParkingAdminServers_ID From ParkingPlaces Where ID = @placeId";

			SqlCommand cmd = connection.CreateCommand();
			cmd.CommandText = commandText;
			cmd.Parameters.Add(new SqlParameter("placeId", placeId));

			DataSet ds = SqlHandler.FillDataSet(cmd);
			var serverId = (int)ds.Tables[0].Rows[0]["ParkingAdminServers_ID"];

			return API.Parking.GetParkingConnectionSetting(Encryption, SaltBytes, serverId, connection);
		}
	}
}
