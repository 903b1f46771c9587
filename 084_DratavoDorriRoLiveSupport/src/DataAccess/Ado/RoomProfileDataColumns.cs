  using System;
  using System.Data.Common;
  using System.Reactive.Linq;
  using System.Reactive.Disposables;
  using Microsoft.Data.SqlClient;
  using System.CodeDom.Compiler;

  namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado 
  {
    [Flags]
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public enum RoomProfileDataColumns : long 
    {
      /// <summary>
      /// Refers to all columns in a table, view
      /// </summary>
      All = -1L, 
      /// <summary>
      /// Refers to none of the columns in a table, view
      /// </summary>
      None = 0L,
      /// <summary>
      /// Represents the member: Id
      /// </summary>
      Id = 1L,
      /// <summary>
      /// Represents the member: Name
      /// </summary>
      Name = 2L,
      /// <summary>
      /// Represents the member: AllowPublicJoin
      /// </summary>
      AllowPublicJoin = 4L,
      /// <summary>
      /// Represents the member: ExpirationTime
      /// </summary>
      ExpirationTime = 8L
    }
  }
