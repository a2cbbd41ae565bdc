using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Reflection.Emit;
using Se.AlteTec.License;
using Se.AlteTec.License.RestrictionTypes;
using Xunit;

namespace ImageVault.Tests
{
	// The licence check stays in force: no key and no licence file are made here; these are the refusals.
	public class LicenseTests
	{
		[Fact]
		public void ACallerWithoutLicenseSettingsIsRefused()
		{
			// Passing null, the refusal reports that 0 LicenseSettingsAttribute were found; the
			// check requires exactly one.
			LicenseException ex = Assert.Throws<LicenseException>(() => LicenseRuntime.ValidateLicense(null));
			Assert.Contains("exactly one LicenseSettingsAttribute, this has 0", ex.Message);
		}

		[Fact]
		public void ACallerWhoseKeyResourceIsMissingIsRefused()
		{
			// A caller assembly made on the fly that names a key resource no assembly holds.
			AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("LicensedCaller"), AssemblyBuilderAccess.Run);
			// The three strings go to whichever constructor reflection lists first, so reordering
			// or adding constructors changes what this builds.
			ab.SetCustomAttribute(new CustomAttributeBuilder(typeof(LicenseSettingsAttribute).GetConstructors()[0],
				new object[] { "Missing.publicKey.xml", "ImageVault", "ImageVault.license" }));
			TypeBuilder tb = ab.DefineDynamicModule("LicensedCaller").DefineType("Caller", TypeAttributes.Public);
			ILGenerator il = tb.DefineMethod("Run", MethodAttributes.Public | MethodAttributes.Static).GetILGenerator();
			il.Emit(OpCodes.Ldnull);
			// The call is emitted inside the dynamic assembly so that the check runs with that
			// assembly, and its attribute, as the caller.
			il.Emit(OpCodes.Call, typeof(LicenseRuntime).GetMethod("ValidateLicense"));
			il.Emit(OpCodes.Ret);
			MethodInfo run = tb.CreateType().GetMethod("Run");
			// Invoke wraps anything the called method throws in TargetInvocationException, so the
			// licence error is read from InnerException.
			TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => run.Invoke(null, null));
			Assert.IsType<LicenseException>(ex.InnerException);
			Assert.Contains("Cannot get publicKey resource", ex.InnerException.Message);
		}

		[Fact]
		public void ImageVaultIsRefusedWhenEPiServersLicenseRefusesToo()
		{
			// The site's own caller: no key is in the licence runtime, and the EPiServer 4 bridge has no Create+ licence.
			LicenseException ex = Assert.Throws<LicenseException>(() => ImageStoreNET.License.IVLicenseRuntime.ValidateLicense(null));
			// The refusal names the key resource the runtime looked up; the assertion depends on
			// that exact text.
			Assert.Contains("publicKeyResource:Se.AlteTec.License.publicKey.xml", ex.Message);
		}

		[Fact]
		public void AnExpiredValidToDateIsRefused()
		{
			ValidToRestriction restriction = new ValidToRestriction();
			// Yesterday's date in the format ValidToString is given here, so the restriction has
			// already lapsed.
			restriction.ValidToString = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
			LicenseException ex = Assert.Throws<LicenseException>(() => restriction.Validate());
			Assert.Contains("expired", ex.Message);
		}

		[Fact]
		public void AnIPAddressThatIsNotThisMachinesIsRefused()
		{
			IPAddressRestriction restriction = new IPAddressRestriction();
			// This address is reserved for documentation, so no adapter on a test machine should
			// carry it.
			restriction.Address = "192.0.2.1";
			Assert.Throws<LicenseException>(() => restriction.Validate());
		}

		[Fact]
		public void AMacAddressOrDomainThatIsNotThisMachinesIsRefused()
		{
			Assert.Contains("restricted to macAddress", Assert.Throws<LicenseException>(() => new MACRestriction("02-00-5E-00-00-01").Validate()).Message);
			Assert.Contains("restricted to the domain", Assert.Throws<LicenseException>(() => new DomainRestriction("example.invalid").Validate()).Message);
			// The same rules pass for this machine's own adapter and host name.
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				byte[] mac = adapter.GetPhysicalAddress().GetAddressBytes();
				// Adapters without a hardware address and the loopback adapter are skipped.
				if (mac.Length > 0 && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				{
					// BitConverter.ToString writes hyphen-joined upper-case hex pairs, the same
					// form as the refused address above; for example, bytes 0x0A, 0x1B become
					// "0A-1B".
					new MACRestriction(BitConverter.ToString(mac)).Validate();
				}
			}
			new DomainRestriction(Dns.GetHostName()).Validate();
		}
	}
}
