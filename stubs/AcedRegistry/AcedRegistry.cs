// Stand-in for the third-party AcedRegistry class that GAlarmReload uses to write the shell's
// "Next" alarm time: a small replacement over Microsoft.Win32.Registry with only the members
// GAlarmReload calls. A writable open creates the key; Put(name, DateTime) stores the 8-byte
// DateTime.Ticks as a binary value.
using System;
using Microsoft.Win32;

public enum AcedRootKey
{
	CurrentUser
}

public class AcedRegistry : IDisposable
{
	private RegistryKey key;

	public AcedRegistry(AcedRootKey root, string name, bool writable)
	{
		key = writable ? Registry.CurrentUser.CreateSubKey(name) : Registry.CurrentUser.OpenSubKey(name);
	}

	public void Put(string name, DateTime value)
	{
		key.SetValue(name, BitConverter.GetBytes(value.Ticks), RegistryValueKind.Binary);
	}

	public void Dispose()
	{
		key.Close();
	}
}
