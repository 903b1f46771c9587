/*
 * Describes one permission, its parent and category, and whether it is allowed, and can copy
 * itself.
 */
namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class PermissionEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ResourceType ResourceType { get; set; }
        public bool IsAllowed { get; set; }
        public int? ParentId { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Copies every property into a new object, so PermissionRegistry can change IsAllowed on
        /// the copy without touching its shared catalogue.
        /// </summary>
        public PermissionEntity Clone()
        {
            return new PermissionEntity
            {
                Id = Id,
                Name = Name,
                ResourceType = ResourceType,
                IsAllowed = IsAllowed,
                ParentId = ParentId,
                Category = Category
            };
        }
    }
}
