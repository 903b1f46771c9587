namespace Dratavo.DorriRo.Framework.RestApi.Models
{
    using System;

    /// <summary>
    /// The content of a message that tells of an operation on a resource: what was done, to which
    /// element, by whom and when, with the element's value before and after.
    /// </summary>
    /// <typeparam name="T">The type of the element's value.</typeparam>
    public class OperationMessageContent<T>
    {
        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        public ResourceOperation Operation { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the element.
        /// </summary>
        public string ElementId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the element's parent.
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Gets or sets the type of the element.
        /// </summary>
        public string ElementType { get; set; }

        /// <summary>
        /// Gets or sets the attribute of the element the operation changed.
        /// </summary>
        public string ElementAttribute { get; set; }

        /// <summary>
        /// Gets or sets the service the element belongs to.
        /// </summary>
        public string ElementSource { get; set; }

        /// <summary>
        /// Gets or sets the public identifier of the user who made the operation.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets when the operation was made (UTC).
        /// </summary>
        public DateTime OperationDate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Gets or sets the value before the operation.
        /// </summary>
        public T OldValue { get; set; }

        /// <summary>
        /// Gets or sets the value after the operation.
        /// </summary>
        public T NewValue { get; set; }
    }
}
