// ELDANOR.API.Parking: the project's own dispatch to the 001 parking providers (ParkingBase), written from its caller
// (006 ModernParking); ParkingConnectionSettings and EndPoints are written from their uses in ParkingBase.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using ELDANOR.Common;
using ELDANOR.Data.Models.Parking;
using ELDANOR.Data.Utilities;
using Microsoft.Data.SqlClient;

namespace ELDANOR.API;

/// <summary>
/// One row of ParkingAdminServers with its Password already decrypted. SystemType chooses which
/// provider the calls go to.
/// </summary>
public class ParkingConnectionSettings
{
    public int ID { get; set; }
    public string CompanyKey { get; set; }
    public string Password { get; set; }
    public Common.Parking SystemType { get; set; }
}

/// <summary>
/// Creating and deleting both call the provider first and touch Parking_Users only afterwards. If
/// the provider throws, no row is inserted or deleted.
/// </summary>
public static class Parking
{
    /// <summary>The provider (in ParkingBase) that creates a registration in the parking system SystemType names.</summary>
    public static Func<Registration, ParkingConnectionSettings, Task<Registration>> GetCreate(Common.Parking SystemType) => SystemType switch
    {
        Common.Parking.CityParking => ParkingBase.CityParking.Create,
        Common.Parking.ParkZone => ParkingBase.ParkZone.Create,
        Common.Parking.Apcoa => ParkingBase.Apcoa.Create,
        Common.Parking.QPark => ParkingBase.QPark.Create,
        Common.Parking.COPARK => ParkingBase.COPARK.Create,
        _ => throw new NotSupportedException(SystemType.ToString())
    };

    /// <summary>The provider (in ParkingBase) that removes a registration from the parking system SystemType names.</summary>
    public static Func<ParkingConnectionSettings, Registration, Task> GetDelete(Common.Parking SystemType) => SystemType switch
    {
        Common.Parking.CityParking => ParkingBase.CityParking.Delete,
        Common.Parking.ParkZone => (s, u) => ParkingBase.ParkZone.Delete(s, u.UserIDFromParkingSystem),
        Common.Parking.Apcoa => (s, u) => ParkingBase.Apcoa.Delete(s, u.UserIDFromParkingSystem),
        Common.Parking.QPark => (s, u) => ParkingBase.QPark.Delete(s, u.UserIDFromParkingSystem),
        Common.Parking.COPARK => (s, u) => ParkingBase.COPARK.Delete(s, u.UserIDFromParkingSystem),
        _ => throw new NotSupportedException(SystemType.ToString())
    };

    /// <summary>
    /// Inserts the local row from the provider's returned Registration, except ParkingPlaces_ID,
    /// which comes from the input. Connection must already be open.
    /// </summary>
    public static async Task<Registration> CreateUser(Registration User, ParkingConnectionSettings ParkingConnectionSetting, SqlConnection Connection, ELDANORPrograms Program)
    {
        // An unsupported SystemType throws NotSupportedException here, before any provider call or
        // insert.
        Registration created = await GetCreate(ParkingConnectionSetting.SystemType)(User, ParkingConnectionSetting);
        SqlCommand cmd = Connection.CreateCommand();
        cmd.CommandText = @"
Insert Into Parking_Users (SLI_ID, RegNo, ParkingPlaces_ID, UserIDFromParkingSystem, WhenCreated, WhenUpdated, NeedToBeUpdated)
Values (@SLI_ID, @RegNo, @ParkingPlaces_ID, @UserIDFromParkingSystem, GetDate(), GetDate(), 0)";
        // A null Value would leave the parameter unsupplied, so a null SLI_ID is sent as DBNull.
        cmd.Parameters.Add(new SqlParameter("SLI_ID", (object)created.SLI_ID ?? DBNull.Value));
        // Only the first plate is stored. An empty Plates throws before the insert.
        cmd.Parameters.Add(new SqlParameter("RegNo", created.Plates[0]));
        cmd.Parameters.Add(new SqlParameter("ParkingPlaces_ID", User.ParkingPlaces_ID));
        cmd.Parameters.Add(new SqlParameter("UserIDFromParkingSystem", (object)created.UserIDFromParkingSystem ?? DBNull.Value));
        // WhenCreated and WhenUpdated come from the server's GetDate(), and NeedToBeUpdated starts
        // at 0.
        await cmd.ExecuteNonQueryAsync();
        return created;
    }

    /// <summary>
    /// Removes the registration at the provider, then deletes the row by User.Parking_Users_ID.
    /// </summary>
    public static async Task DeleteUser(Registration User, ParkingConnectionSettings ParkingConnectionSetting, SqlConnection Connection, ELDANORPrograms Program)
    {
        // CityParking receives the whole Registration. The other four providers receive only
        // UserIDFromParkingSystem.
        await GetDelete(ParkingConnectionSetting.SystemType)(ParkingConnectionSetting, User);
        await DeleteUserFromDB(User.Parking_Users_ID, Connection, Program);
    }

    /// <summary>
    /// An ID that matches no row deletes nothing and raises no error.
    /// </summary>
    public static async Task DeleteUserFromDB(int Parking_Users_ID, SqlConnection Connection, ELDANORPrograms Program)
    {
        SqlCommand cmd = Connection.CreateCommand();
        cmd.CommandText = "Delete From Parking_Users Where ID = @ID";
        cmd.Parameters.Add(new SqlParameter("ID", Parking_Users_ID));
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Reads the settings synchronously by ServerID and throws ELDANORException with NotFound when
    /// the row is missing.
    /// </summary>
    public static ParkingConnectionSettings GetParkingConnectionSetting(bool Encryption, byte[] SaltBytes, int ServerID, SqlConnection Connection)
    {
        SqlCommand cmd = Connection.CreateCommand();
        cmd.CommandText = "Select ID, SystemType, CompanyKey, Password From ParkingAdminServers Where ID = @ID";
        cmd.Parameters.Add(new SqlParameter("ID", ServerID));
        using SqlDataReader reader = cmd.ExecuteReader();
        if (!reader.Read())
        {
            throw new ELDANORException("Parking server not found", ELDANORExceptionCode.NotFound);
        }
        // SystemType is read as an int and cast to the enum. The stored Password is decrypted with
        // the Encryption flag and SaltBytes.
        return new ParkingConnectionSettings
        {
            ID = (int)reader["ID"],
            SystemType = (Common.Parking)(int)reader["SystemType"],
            CompanyKey = reader["CompanyKey"].ToString(),
            Password = EncryptDecrypt.GetDecryptedValue(Encryption, SaltBytes, reader["Password"].ToString())
        };
    }
}

public static class EndPoints
{
    /// <summary>Sets the time-outs (minutes) and lifts the message size limits of a SOAP endpoint.</summary>
    public static void UpdateEndPointSettings(ServiceEndpoint EndPoint, int TimeOutMinutes)
    {
        // For example, TimeOutMinutes 5 sets the open, close, send and receive timeouts to five
        // minutes each.
        TimeSpan timeOut = TimeSpan.FromMinutes(TimeOutMinutes);
        EndPoint.Binding.OpenTimeout = EndPoint.Binding.CloseTimeout = EndPoint.Binding.SendTimeout = EndPoint.Binding.ReceiveTimeout = timeOut;
        // Only HTTP bindings get the size limits raised. Any other binding gets just the timeouts.
        if (EndPoint.Binding is HttpBindingBase http)
        {
            http.MaxReceivedMessageSize = int.MaxValue;
            http.MaxBufferSize = int.MaxValue;
        }
    }
}
