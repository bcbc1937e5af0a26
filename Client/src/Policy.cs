/*
 * Loads the server certificate from a Resources text asset into a shared static field, and reports
 * that any URL should be checked.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

public class Policy
{
	public static X509Certificate Certificate;

	public static bool ShouldCheckCertificate(string url)
	{
		bool shouldCheck = true;
		return shouldCheck;
	}

	public static X509Certificate LoadServerCertificate()
	{
		TextAsset certificateData = Resources.Load("ServerCertificate") as TextAsset;
		return new X509Certificate(certificateData.bytes);
	}
}
