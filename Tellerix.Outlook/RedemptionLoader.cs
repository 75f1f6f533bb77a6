using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Tellerix.Outlook.Exceptions;
using SolmeVan;

namespace Tellerix.Outlook
{
	/// <summary>
	/// Helper class to load SolmeVan.dll and to create instances of objects determined by Redemption. 
	/// </summary>
	public static partial class RedemptionLoader
	{
		#region Implementation

		const string RedemptionAuthKey = "<redemption-auth-key>";

		/// <summary>
		/// Calls DllGetClassObject, passing clsId and iid values, 
		/// to get an instance of the IClassFactory.
		/// </summary>
		/// <param name="ClassId">CLSID being asked for from the .dll.</param>
		/// <param name="InterfaceId">Interface ID being asked for.  In this case, IClassFactory</param>
		/// <param name="ppunk">Output parameter that receives the IClassFactory object</param>
		/// <returns>int representing success</returns>
		private delegate int DllGetClassObject(ref Guid ClassId, ref Guid InterfaceId,
		   [MarshalAs(UnmanagedType.Interface)] out object ppunk);

		/// <summary>
		/// This declaration simulates the IClassFactory interface.
		/// </summary>
		[ComImport]
		[Guid("00000001-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[ComVisible(false)]
		private interface IClassFactory
		{
			void CreateInstance([MarshalAs(UnmanagedType.Interface)]object unkOuter,
			  ref Guid refiid,
			  [MarshalAs(UnmanagedType.Interface)] out object ppunk);
		}

		#region Operating System Interop Methods
		/// <summary>
		/// Wrapper class for interop calls to kernel32.dll
		/// </summary>
		private static class Win32NativeMethods
		{
			/// <summary>		
			/// Retrieves the address of an exported function or variable from the specified dynamic-link library (DLL). 
			/// </summary>
			/// <param name="hModule">[in] Handle to the DLL module that contains the function or variable. The LoadLibrary, LoadLibraryEx, GetModuleHandle, or GetModuleHandleEx function returns this handle. </param>
			/// <param name="lpProcName">[in] Pointer to a null-terminated string containing the function or variable name, or the function's ordinal value. If this parameter is an ordinal value, it must be in the low-order word; the high-order word must be zero</param>
			/// <returns>If the function succeeds, the return value is the address of the exported function or variable.
			/// If the function fails, the return value is NULL.
			/// To get extended error information, call GetLastError. </returns>
			/// <remarks>Do NOT free the module handle!</remarks>
			[DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Ansi), SuppressMessage("Microsoft.Globalization", "CA2101", Justification = "Changing CharSet to Unicode breaks functionality.")]
			public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

			/// <summary>		
			/// Loads the specified module into the address space of the calling process. The specified module may cause other modules to be loaded.
			///</summary>
			///<param name="lpFileName">[in] Pointer to a null-terminated string that names the module to load. The name specified is the file name of the module and is not related to the name stored in the library module itself, as specified by the LIBRARY keyword in the module-definition (.def) file</param>
			///<returns>If the function succeeds, the return value is a handle to the module.
			/// If the function fails, the return value is NULL. To get extended error information, call GetLastError. </returns>
			[DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
			public static extern IntPtr LoadLibraryW(string lpFileName);
		}
		#endregion

		/// <summary>
		/// The library is loaded on first use and then kept for the life of the process; the handle
		/// is never freed.
		/// </summary>
		private static IntPtr redemptionDllHandle = IntPtr.Zero;
		private static IntPtr dllGetClassObject = IntPtr.Zero;
		private static string dllFileName32 = "SolmeVan.dll";
		private static string dllFileName64 = "SolmeVan64.dll";

		/// <summary>
		/// This is the IID of the standard COM interface IClassFactory, used to ask the library for
		/// a class factory.
		/// </summary>
		static Guid IIDClassFactory = new Guid("00000001-0000-0000-C000-000000000046");
		/// <summary>
		/// This is the IID of IUnknown, the interface asked of each new object; calls on it go
		/// through late binding.
		/// </summary>
		static Guid IIDUnknown = new Guid("00000000-0000-0000-C000-000000000046");

		#region Redemption Creation Methods

		/// <summary>
		/// Each factory method creates its object straight from the bundled library by CLSID, so no
		/// registry entry is needed.
		/// </summary>
		public static RDOSession CreateRdoSession()
		{
			return (RDOSession)NewRedemptionObject(new Guid("29AB7A12-B531-450E-8F7A-EA94C2F3C05F"));
		}

		public static SafeMailItem CreateSafeMailItem()
		{
			return (SafeMailItem)NewRedemptionObject(new Guid("741BEEFD-AEC0-4AFF-84AF-4F61D15F5526"));
		}

		public static SafeContactItem CreateSafeContactItem()
		{
			return (SafeContactItem)NewRedemptionObject(new Guid("4FD5C4D3-6C15-4EA0-9EB9-EEE8FC74A91B"));
		}

		public static SafeAppointmentItem CreateSafeAppointmentItem()
		{
			return (SafeAppointmentItem)NewRedemptionObject(new Guid("620D55B0-F2FB-464E-A278-B4308DB1DB2B"));
		}

		public static SafeTaskItem CreateSafeTaskItem()
		{
			return (SafeTaskItem)NewRedemptionObject(new Guid("7A41359E-0407-470F-B3F7-7C6A0F7C449A"));
		}

		public static SafeJournalItem CreateSafeJournalItem()
		{
			return (SafeJournalItem)NewRedemptionObject(new Guid("C5AA36A1-8BD1-47E0-90F8-47E7239C6EA1"));
		}
		public static SafeMeetingItem CreateSafeMeetingItem()
		{
			return (SafeMeetingItem)NewRedemptionObject(new Guid("FA2CBAFB-F7B1-4F41-9B7A-73329A6C1CB7"));
		}

		public static SafePostItem CreateSafePostItem()
		{
			return (SafePostItem)NewRedemptionObject(new Guid("11E2BC0C-5D4F-4E0C-B438-501FFE05A382"));
		}

		public static SafeReportItem CreateSafeReportItem()
		{
			return (SafeReportItem)NewRedemptionObject(new Guid("D46BA7B2-899F-4F60-85C7-4DF5713F6F18"));
		}

		public static MAPIFolder CreateMapiFolder()
		{
			return (MAPIFolder)NewRedemptionObject(new Guid("03C4C5F4-1893-444C-B8D8-002F0034DA92"));
		}

		public static SafeCurrentUser CreateSafeCurrentUser()
		{
			return (SafeCurrentUser)NewRedemptionObject(new Guid("7ED1E9B1-CB57-4FA0-84E8-FAE653FE8E6B"));
		}

		public static SafeDistList CreateSafeDistList()
		{
			return (SafeDistList)NewRedemptionObject(new Guid("7C4A630A-DE98-4E3E-8093-E8F5E159BB72"));
		}

		public static AddressLists CreateAddressLists()
		{
			return (AddressLists)NewRedemptionObject(new Guid("37587889-FC28-4507-B6D3-8557305F7511"));
		}

		public static MAPITable CreateMapiTable()
		{
			return (MAPITable)NewRedemptionObject(new Guid("A6931B16-90FA-4D69-A49F-3ABFA2C04060"));
		}

		public static MAPIUtils CreateMapiUtils()
		{
			return (MAPIUtils)NewRedemptionObject(new Guid("4A5E947E-C407-4DCC-A0B5-5658E457153B"));
		}

		public static SafeInspector CreateSafeInspector()
		{
			return (SafeInspector) NewRedemptionObject(new Guid("ED323630-B4FD-4628-BC6A-D4CC44AE3F00"));
		}
		#endregion

		/// <summary>
		/// Creates a Redemption object from the loaded .dll through its class factory,
		/// replacing the call to Type.GetTypeFromCLSID(clsid), and sets its authentication key.
		/// </summary>
		/// <returns>Redemption object with the correct authkey</returns>
		private static IUnknown NewRedemptionObject(Guid guid)
		{
			object retObj;

			// Only the first call loads the library; later calls reuse the cached function
			// pointer.
			if (redemptionDllHandle.Equals(IntPtr.Zero))
			{
				#region Get the proper Redemption .dll file
				//Retrieve the correct .dll file name out of the process bitness.
				string fileName;
				try
				{
					// The library bitness must match the process, since a 32-bit DLL cannot load
					// into a 64-bit process and the reverse also fails.
					fileName = Environment.Is64BitProcess ? dllFileName64 : dllFileName32;
				}
				catch (Exception ex)
				{
					throw new RedemptionException("Failure determining operating system, application, and outlook compatibility.", ex);
				}

				// CodeBase is a file URI; its local path gives the folder next to this
				// assembly.
				string redemptionDllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
				if (!string.IsNullOrEmpty(redemptionDllPath))
				{
					redemptionDllPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
				}

				// The full path is given so that LoadLibraryW loads the bundled copy and not one
				// found on the search path.
				string dllFile = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", redemptionDllPath, fileName);

				if (File.Exists(dllFile))
				{
					redemptionDllHandle = Win32NativeMethods.LoadLibraryW(dllFile);
					//LoadLibraryW sets pointer to null if it fails.
					if (redemptionDllHandle.Equals(IntPtr.Zero))
					{
						throw new RedemptionException(string.Format(CultureInfo.InvariantCulture, "Could not load '{0}'\n.", dllFile));
					}
				}
				else
				{
					throw new RedemptionException(string.Format(CultureInfo.InvariantCulture, "File not found '{0}'\nMake sure the dll exists.", dllFile));
				}

				//Grab the method pointer that invokes the document
				dllGetClassObject = Win32NativeMethods.GetProcAddress(redemptionDllHandle, "DllGetClassObject");

				// Without this export, no class factory can be reached, so the load fails at once.
				if (dllGetClassObject.Equals(IntPtr.Zero))
				{
					throw new RedemptionException("Could not retrieve a pointer to the 'DllGetClassObject' function exported by the dll");
				}
				#endregion Get the proper Redemption .dll file
			}

			//Convert the .dll method pointer into a callable method
			var dllMethod = (DllGetClassObject)Marshal.GetDelegateForFunctionPointer(dllGetClassObject, typeof(DllGetClassObject));

			object factoryObject;
			//Invoke the .dll method to get the IClass Factory
			var output = dllMethod(ref guid, ref IIDClassFactory, out factoryObject);
			// Any nonzero HRESULT means the class factory for that CLSID could not be obtained.
			if (output != 0)
			{
				throw new RedemptionException(string.Format(CultureInfo.InvariantCulture, "DllGetClassObject failed for object with GUID {0}.", guid.ToString()));
			}

			var factory = factoryObject as IClassFactory;

			//Create the redemption object from the class factory.
			factory.CreateInstance(null, ref IIDUnknown, out retObj);


			if (retObj != null)
			{
				// The AuthKey is set through late binding, since the object is typed only as
				// object at this point.
				retObj.GetType().InvokeMember("AuthKey", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, retObj, new object[] { RedemptionLoader.RedemptionAuthKey }, CultureInfo.InvariantCulture);
			}

			//All methods retaining a pointer have been invoked prior to this, 
			//hence it is safe to release the factory objects.
			Marshal.ReleaseComObject(factoryObject);
			// factory and factoryObject wrap the same COM object, so the single release above
			// covers both references.
			return retObj as IUnknown;
		}

		#endregion Implementation
	}
}
