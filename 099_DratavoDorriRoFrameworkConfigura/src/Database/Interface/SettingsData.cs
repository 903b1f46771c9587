namespace Dratavo.DorriRo.Framework.Configuration.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;

    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class SettingsData : IEquatable<SettingsData>
    {
        /// <summary>
        /// Nullable 'Guid' value from the database
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// Nullable 'Int' value from the database
        /// </summary>
        public int? GroupId { get; set; }

        /// <summary>
        /// 'String' value from the database
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 'String' value from the database
        /// </summary>
        public string Data { get; set; }

        public bool Equals(SettingsData other)
        {
            if (other == null)
            {
                return false;
            }

            var result = (this.UserId == other.UserId) &&
                (this.GroupId == other.GroupId) &&
                (this.Name == other.Name) &&
                (this.Data == other.Data);

            return result;
        }

        public override bool Equals(object obj)
        {
            SettingsData query = obj as SettingsData;

            if (query == null)
            {
                return false;
            }
            else
            {
                return Equals(query);
            }
        }

        public override int GetHashCode()
        {
            return (this.GroupId.HasValue ? this.GroupId.GetHashCode() : 0) ^
                (this.UserId.HasValue ? this.UserId.GetHashCode() : 0) ^
                (this.Name != null ? this.Name.GetHashCode() : 0) ^
                (this.Data != null ? this.Data.GetHashCode() : 0);
        }
    }
}
