/*
 * Static device checks; IsKamcordEnabled first consults IsSupported and Kamcord.IsEnabled.
 */
using UnityEngine;

public class SupportedDevices 
{
	public static bool IsSupported()
	{
		return true;
	}

	public static bool IsKamcordEnabled()
	{
		if(!IsSupported() || !Kamcord.IsEnabled())
		{
			return false;
		}

		return false;
	}
}
