using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

// Base model class for all room construction profiles where all values are configurable per Room.
public abstract class BaseProfile
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
