/*
 * Validates a location image model: the name must be non-empty and pass an injected async check,
 * while the image bytes must be non-empty, within a size limit, and begin with a known signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using FluentValidation.Validators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations
{
    internal class LocationImageValidator<T> : DatabaseModelValidator<T>
        where T : LocationImage
    {
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes, and an image of exactly that length still passes.
        /// </summary>
        private const int MaxImageSizeInBytes = 1024 * 1024 * 5;

        public const string ImageTypeErrorCode = "ImageTypeValidator";

        public const string ImageMaxSizeErrorCode = "MaxSizeImageValidator";

        /// <summary>
        /// Key lookup ignores case, and the keys also make up the type error message.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, byte[]> KnownSignatures =
            new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase)
            {
                { "png", [137, 80, 78, 71, 13, 10, 26, 10] },
                { "jpeg", [255, 216, 255] }
            };

        public LocationImageValidator(
            IAsyncPropertyValidator<T, string> nameValidator)
        {
            this.RuleFor(model => model.Name).NotEmpty().SetAsyncValidator(nameValidator);

            // Each Must has its own message and error code, so callers can tell a size failure
            // from a type failure.
            this.RuleFor(model => model.Image)
                .NotEmpty()
                .Must(BeValidSize)
                .WithMessage("Image max size exceeded")
                .WithErrorCode(ImageMaxSizeErrorCode)
                .Must(BeValidImageType)
                .WithMessage($"Image must be of type {string.Join(" or ", KnownSignatures.Keys)}")
                .WithErrorCode(ImageTypeErrorCode);
        }

        private static bool BeValidSize(byte[] image)
        {
            if (image == null)
            {
                return false;
            }

            return image.Length <= MaxImageSizeInBytes;
        }

        private static bool BeValidImageType(byte[] image)
        {
            if (image == null)
            {
                return false;
            }

            // Only the first signature.Length bytes are compared, so an image shorter than a
            // signature fails that signature.
            return KnownSignatures.Values.Any(signature => image.Take(signature.Length).SequenceEqual(signature));
        }
    }
}
