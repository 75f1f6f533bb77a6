/*
 * Carries a product's old and new version information for handlers of a version change event.
 */
namespace Tellerix.Common.Factories {
	using System;

  public class VersionChangedEventArgs : EventArgs {
    ProductVersionInfo newVersion;
    ProductVersionInfo oldVersion;

  	/// <summary>
  	/// The new version comes first and the old version second in the argument order.
  	/// </summary>
  	public VersionChangedEventArgs(ProductVersionInfo newVersion, ProductVersionInfo oldVersion) {
  		this.oldVersion = oldVersion;
  		this.newVersion = newVersion;
  	}

    public ProductVersionInfo OldVersion {
      get {
        return oldVersion;
      }
    }

    public ProductVersionInfo NewVersion {
      get {
        return newVersion;
      }
    }
	}
}
