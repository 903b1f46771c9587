using System;

namespace Dratavo.PackageStudio
{
    /// <summary>
    /// The base PackageStudio exception.
    /// </summary>
    public class PackageStudioException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageStudioException"/> class.
        /// </summary>
        public PackageStudioException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageStudioException"/> class with the specified message.
        /// </summary>
        /// <param name="value">The message that describes the error.</param>
        public PackageStudioException(string value) : base(value)
        {
        }

        /// <summary>
        /// Returns a new PackageStudioException representing Project name and project file name are the same
        /// </summary>
        /// <param name="name">The project file name.</param>
        /// <returns>A new PackageStudioException instance.</returns>
        public static PackageStudioException SameNameException(string name)
            => new($"Project name and project file name are the same: '{name}'");
    }
}
