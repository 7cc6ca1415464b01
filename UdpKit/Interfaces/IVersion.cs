using System;

namespace UdpKit.Interfaces {
  /// <summary>
  /// Provides a comparable version interface to provide in-body versioning of systems, their components and/or composite systems.
  /// </summary>
  /// <remarks>Use this interface to provide versioning for network protocols or systems that want to determine version compatibility.</remarks>
  public interface IVersion : IComparable<IVersion>, IComparable<string>, IComparable {
    /// <summary>
    /// The major version part.
    /// </summary>
    int Major { get; }
    /// <summary>
    /// The minor version part.
    /// </summary>
    int Minor { get; }
    /// <summary>
    /// The maintenance part of the version. Usually used for server or b:r hotfixes/maintenance updates.
    /// </summary>
    int Maintenance { get; }
    /// <summary>
    /// The decoration of the version. Has no function in version comparison, but helps to provide information about a version.
    /// </summary>
    /// <example>
    /// A developer or special build or a private release; Alpha, Development, Beta, Private Alpha, Release Candidate...etc.
    /// </example>
    string Decoration { get; }

    /// <summary>
    /// Evaluate if a remote version is backward compatible.
    /// </summary>
    /// <param name="other">A remote version string to test.</param>
    /// <returns><c>True</c> when the remote version is backward compatible with this version, <c>false</c> when not.</returns>
    /// <remarks>Examples:
    /// 0.1.0.0 is backward compatible with a remote version 0.1.0.0 and backward compatible with 0.2.1.1, but not 1.0.0.0
    /// 1.0.0.2 is backward compatible with theremote version 1.0.0.0
    /// </remarks>
    bool IsCompatible(string other);
  }
}
