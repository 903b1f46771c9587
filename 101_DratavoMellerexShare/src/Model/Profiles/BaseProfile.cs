/*
 * Abstract base of every profile type: an id and a name.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.Profiles
{
    public abstract class BaseProfile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
