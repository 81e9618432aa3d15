/*
 * Before uninstall, removes the program's registry registrations, reporting any error in a message
 * box and on the console.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows;
using Melratra.Properties;

namespace Melratra;

[RunInstaller(true)]
public class CustomInstaller : System.Configuration.Install.Installer
{
	protected override void OnBeforeUninstall(IDictionary savedState)
	{
		base.OnBeforeUninstall(savedState);
		try
		{
			HelperRegistry.UnregisterAllForUninstall();
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message);
			Console.WriteLine($"Error removing registry key: {ex.Message}");
		}
	}
}
