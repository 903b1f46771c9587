using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Data
{
    /// <summary>
    ///     Provides a base model with common tracking properties.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         This class automatically sets the <see cref="ValidFrom" /> property to the current UTC time when instantiated,
    ///         unless otherwise assigned.
    ///     </para>
    ///     <para>
    ///         <see cref="DateTime" /> values of unspecified kind are marked as UTC on assignment,
    ///         giving consistent temporal handling across environments.
    ///     </para>
    /// </remarks>
    public record BaseModel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid _id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid? _createdBy;

        [JsonIgnore]
        [NotMapped]
        private DateTime _createdDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid? _modifiedBy;

        [JsonIgnore]
        [NotMapped]
        private DateTime _validFrom;

        /// <summary>
        /// Every new instance starts as modified now; deserialization or the ValidFrom setter
        /// overwrites this afterwards, and CreatedDate keeps its default until assigned.
        /// </summary>
        public BaseModel()
        {
            _validFrom = DateTime.UtcNow;
        }

        /// <summary>
        ///     Gets or sets the unique identifier of the model.
        /// </summary>
        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        ///     Gets or sets the identifier of the creator of the model.
        /// </summary>
        public Guid? CreatedBy
        {
            get => _createdBy;
            set => _createdBy = value;
        }

        /// <summary>
        ///     Gets or sets the creation date.
        /// </summary>
        public DateTime CreatedDate
        {
            get => _createdDate;
            // A value of unspecified kind, for example one read back from storage without kind, is
            // treated as UTC rather than converted.
            set => _createdDate = AdjustToUtc(value);
        }

        /// <summary>
        ///     Gets or sets the identifier of the last modifier of the model.
        /// </summary>
        public Guid? ModifiedBy
        {
            get => _modifiedBy;
            set => _modifiedBy = value;
        }

        /// <summary>
        ///     Gets or sets the start of the validity period of this version of the model.
        /// </summary>
        [Required]
        [JsonPropertyName("modifiedDate")]
        public DateTime ValidFrom
        {
            get => _validFrom;
            // Serialized under "modifiedDate", so JSON input for modified time lands here and is
            // normalized like CreatedDate.
            set => _validFrom = AdjustToUtc(value);
        }

        /// <summary>
        ///     Gets the last modified date derived from <see cref="ValidFrom" />.
        /// </summary>
        /// <remarks>
        ///     This property provides a more intuitive name for modification time,
        ///     while internally mapping to the existing <see cref="ValidFrom" /> property,
        ///     which is serialized as "modifiedDate" in JSON representations.
        /// </remarks>
        [JsonIgnore]
        [NotMapped]
        public DateTime ModifiedDate => ValidFrom;

        /// <summary>
        ///     Normalizes a <see cref="DateTime" /> value to UTC.
        /// </summary>
        /// <param name="value">The input <see cref="DateTime" /> value.</param>
        /// <returns>
        ///     The same value with <see cref="DateTimeKind.Utc" /> if it was <see cref="DateTimeKind.Unspecified" />;
        ///     otherwise, the original value.
        /// </returns>
        protected static DateTime AdjustToUtc(DateTime value)
        {
            // Only Unspecified values are relabelled, with no shift of the clock; Local values
            // pass through unchanged, so a Local time stays local here.
            return value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value;
        }

        /// <summary>
        ///     Copy constructor for record inheritance. Initializes a new instance with values from the specified base model.
        /// </summary>
        /// <param name="original">The model to copy values from.</param>
        protected BaseModel(BaseModel original)
        {
            // Fields are copied directly so the UTC adjustment in the setters is not reapplied to
            // values that were already normalized.
            _createdDate = original._createdDate;
            _validFrom = original._validFrom;
            _id = original._id;
            _createdBy = original._createdBy;
            _modifiedBy = original._modifiedBy;
        }
    }
}
