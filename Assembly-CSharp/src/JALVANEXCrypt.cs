/*
 * Adds, strips and checks a hash header on text. The header is HASH_TAG followed by a hex digest
 * of the body with ms_applicationHash appended, then a newline and the body. AddFileHash writes
 * it. ValidateFileHash strips it through StripFileHash, recomputes the digest with SHA-1 or MD5
 * and compares the two. Md5Sum and SHASum hash the UTF-8 bytes and render them as lowercase hex.
 */
using System;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.Windows;

public class JALVANEXCrypt
{
    public static string ms_applicationHash = string.Empty;

    private const string HASH_TAG = "rrghash_";

    public static string StripFileHash(string inFile, out string hashcode, bool bSHA)
    {

        hashcode = string.Empty;
        // Text without the tag prefix or without any newline is returned whole with an empty
        // hashcode, which never equals a computed digest, so validation fails.
        if (inFile.StartsWith(HASH_TAG) && inFile.IndexOf('\n') >= 0)
        {
            hashcode = inFile.Substring(HASH_TAG.Length, inFile.IndexOf('\n') - HASH_TAG.Length);
            inFile = inFile.Substring(inFile.IndexOf('\n') + 1);
        }
        return inFile;
    }

    public static string AddFileHash(string inFile, bool bSHA)
    {
        string hashcode;
        if (bSHA)
        {
            hashcode = SHASum(inFile + ms_applicationHash);
        }
        else
        {
            hashcode = Md5Sum(inFile + ms_applicationHash);
        }
        return HASH_TAG + hashcode + '\n' + inFile;
    }

    public static bool ValidateFileHash(ref string inFile, bool bSHA)
    {
        string hashcode;
        inFile = StripFileHash(inFile, out hashcode, bSHA);

        if (String.IsNullOrEmpty(ms_applicationHash))
            Debug.LogError("EMPTY SECURITY HASH!!!");

        string newHashcode;
        if (bSHA)
        {
            newHashcode = SHASum(inFile + ms_applicationHash);
        }
        else
        {
            newHashcode = Md5Sum(inFile + ms_applicationHash);
        }

        if (newHashcode == hashcode)
            return true;

        if (JALVANEXMiscTools.IsQABuild())
            if (hashcode != String.Empty)
                Debug.LogError("Validate: " + newHashcode + " != " + hashcode);

        // Even on failure, inFile has already been replaced by the stripped body through the ref
        // parameter.
        return false;
    }

	public static string Md5Sum(string strToEncrypt)
	{
		var ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// hash bytes

		var hashBytes = Crypto.ComputeMD5Hash(bytes);
		
		// Convert the hash bytes to a string (base 16)
		string hashString = "";
		
		for (int i = 0; i < hashBytes.Length; i++)
		{
			// Each byte becomes two lowercase hex characters, e.g. 0x0a becomes "0a"; MD5's 16
			// bytes give exactly 32 characters.
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		return hashString.PadLeft(32, '0');
	}

	public static string SHASum(string strToEncrypt)
	{
		var ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// hash bytes
		var hashBytes = Crypto.ComputeSHA1Hash(bytes);
		
		// Convert the hash bytes to a string (base 16)
		string hashString = "";
		
		for (int i = 0; i < hashBytes.Length; i++)
		{
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		// SHA-1's 20 bytes give 40 characters, so this 32-character PadLeft never adds anything.
		return hashString.PadLeft(32, '0');
	}
}
