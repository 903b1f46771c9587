/*
 * Stores and reads the client certificate record in SQL Server through three stored procedures,
 * opening a fresh connection from the given connection string for each call. The upsert writes all
 * six fields of DsClientCertificateDetailsData, and the auto-update call passes only that flag.
 * The read maps the first row of the result set back into the same type, or returns null when
 * there is no row. Column positions are resolved by name after the first row is read, so the
 * column order in the procedure's result does not matter.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.CommConnections.Common;

namespace Dratavo.DorriRo.Framework.CommConnections.DsClient
{
  public class DsClientCertificateDataProvider : IDsClientCertificateDataProvider
  {
    /// <summary>
    /// Each public method opens and disposes its own connection from this string; no connection is
    /// kept between calls.
    /// </summary>
    private readonly string _imConnectionString;

    /// <summary>
    /// Holds reader ordinals that are looked up by column name, so that values can then be fetched
    /// by position.
    /// </summary>
    private class OrdinalColumnMapping
    {
      public int Thumbprint;
      public int CertificateData;
      public int KeyData;
      public int Expires;
      public int Updated;
      public int AutoUpdate;
    }

    public DsClientCertificateDataProvider(string imConnectionString)
    {
      _imConnectionString = imConnectionString;
    }

    public async Task AddOrUpdateMobiControlClientCertificate(DsClientCertificateDetailsData certificate,
        CancellationToken cancellationToken)
    {
      // A null certificate throws before any connection is opened.
      ArgumentNullException.ThrowIfNull(certificate);

      using var imConnection = new SqlConnection(_imConnectionString);
      await imConnection.OpenAsync(cancellationToken);

      using var imCommand = new SqlCommand("im_UpsertMcCertificate", imConnection);
      imCommand.CommandType = CommandType.StoredProcedure;

      imCommand.Parameters.AddWithValue("@Thumbprint", certificate.Thumbprint);
      imCommand.Parameters.AddWithValue("@CertificateData", certificate.CertData);
      imCommand.Parameters.AddWithValue("@KeyData", certificate.KeyData);
      imCommand.Parameters.AddWithValue("@Expires", certificate.Expires);
      imCommand.Parameters.AddWithValue("@Updated", certificate.Updated);
      imCommand.Parameters.AddWithValue("@AutoUpdate", certificate.AutoUpdate);

      await imCommand.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task UpdateMobiControlClientCertificateAutoUpdate(bool autoUpdate, CancellationToken cancellationToken)
    {
      using var imConnection = new SqlConnection(_imConnectionString);
      await imConnection.OpenAsync(cancellationToken);

      using var imCommand = new SqlCommand("im_UpdateMcCertificateAutoUpdate", imConnection);
      imCommand.CommandType = CommandType.StoredProcedure;

      // The flag is the only parameter, so no certificate key is sent with this update.
      imCommand.Parameters.AddWithValue("@AutoUpdate", autoUpdate);

      await imCommand.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<DsClientCertificateDetailsData?> GetMobiControlClientCertificate(
        CancellationToken cancellationToken)
    {
      using var imConnection = new SqlConnection(_imConnectionString);
      await imConnection.OpenAsync(cancellationToken);
      using var imCommand = new SqlCommand("im_GetMcCertificate", imConnection);
      imCommand.CommandType = CommandType.StoredProcedure;

      using var imReader = await imCommand.ExecuteReaderAsync(cancellationToken);

      // With no row the method returns null, which the auto-update service treats as a missing
      // certificate that needs renewal.
      if (!await imReader.ReadAsync(cancellationToken))
      {
        return null;
      }

      var ordinalColumnMapping = ConstructOrdinalColumnMapping(imReader);

      // GetString, GetDateTime and GetBoolean throw on a database NULL, so every one of these
      // columns must hold a value for the read to succeed.
      var certificate = new DsClientCertificateDetailsData
      {
        Thumbprint = imReader.GetString(ordinalColumnMapping.Thumbprint),
        CertData = imReader.GetString(ordinalColumnMapping.CertificateData),
        KeyData = imReader.GetString(ordinalColumnMapping.KeyData),
        Expires = imReader.GetDateTime(ordinalColumnMapping.Expires),
        Updated = imReader.GetDateTime(ordinalColumnMapping.Updated),
        AutoUpdate = imReader.GetBoolean(ordinalColumnMapping.AutoUpdate),
      };

      return certificate;
    }

    /// <summary>
    /// GetOrdinal throws IndexOutOfRangeException when a named column is absent from the result
    /// set.
    /// </summary>
    private static OrdinalColumnMapping ConstructOrdinalColumnMapping(SqlDataReader reader)
    {
      return new OrdinalColumnMapping
      {
        Thumbprint = reader.GetOrdinal("Thumbprint"),
        CertificateData = reader.GetOrdinal("CertificateData"),
        KeyData = reader.GetOrdinal("KeyData"),
        Expires = reader.GetOrdinal("Expires"),
        Updated = reader.GetOrdinal("Updated"),
        AutoUpdate = reader.GetOrdinal("AutoUpdate"),
      };
    }
  }
}
