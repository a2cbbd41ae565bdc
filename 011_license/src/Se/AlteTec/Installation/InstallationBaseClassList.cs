/*
 * Wraps CollectionBase as a list typed to InstallationBaseClass: the indexer, Add, Remove and
 * Insert pass through the inner List, whose hooks reject any value of another type with
 * ArgumentException.
 */
using System;
using System.Collections;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// This class describes a collection of InstallationBaseClass.
	/// </summary>
	public class InstallationBaseClassList : CollectionBase
	{
		public InstallationBaseClass this[int i]
		{
			get
			{
				// The cast holds for stored items because the validation hooks admit only
				// InstallationBaseClass instances.
				return (InstallationBaseClass) List[i];
			}
			set
			{
				List[i]=value;
			}
		}

		public InstallationBaseClassList(){}

		public int Add(InstallationBaseClass installationBaseClass)
		{
			return List.Add(installationBaseClass);
		}
		public void Remove(InstallationBaseClass installationBaseClass)
		{
			List.Remove(installationBaseClass);
		}
		public int GetIndex(InstallationBaseClass installationBaseClass)
		{
			// Returns the first position whose item matches by ==, which is reference equality
			// unless InstallationBaseClass overloads it, or -1 when none matches.
			for(int i=0;i<Count;i++)
			{
				if(this[i]==installationBaseClass)
					return i;
			}
			return -1;
		}
		public void Insert(int index, InstallationBaseClass installationBaseClass)
		{
			List.Insert(index,installationBaseClass); 
		}
		/// <summary>
		/// These hooks repeat OnValidate's check, and a null value fails the is test, so null is
		/// rejected too.
		/// </summary>
		protected override void OnInsert(int index, Object value)
		{
			if(!(value is InstallationBaseClass))
				throw new ArgumentException("value must be of type InstallationBaseClass.", "value");
		}
		protected override void OnRemove(int index, Object value) 
		{
			if(!(value is InstallationBaseClass))
				throw new ArgumentException("value must be of type InstallationBaseClass.", "value");
		}
		protected override void OnSet(int index, Object oldValue, Object newValue) 
		{
			if(!(newValue is InstallationBaseClass))
				throw new ArgumentException("newValue must be of type InstallationBaseClass.", "newValue");
		}
		protected override void OnValidate(Object value) 
		{
			// Validate to ensure new item is of right type. 
			if(!(value is InstallationBaseClass))
				throw new ArgumentException("value must be of type InstallationBaseClass.");
		}
	}
}
