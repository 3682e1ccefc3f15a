namespace DalveFen.WebInterface.Helpers
{
	using System;
	using System.Security.Cryptography;
	using Microsoft.Extensions.Configuration;

	public static class CryptoHelper
	{
		public static RSA GetRsaFromXml(IConfiguration configuration)
		{
			var rsa = RSA.Create();
			rsa.FromXmlString(configuration["WebInterface:RsaKeyXml"]);
			return rsa;
		}

		public static string GenerateJwtSecret()
		{
			var key = new byte[32];
			RandomNumberGenerator.Create().GetBytes(key);
			return Convert.ToBase64String(key);
		}

		public static string GenerateRsaKeyXml()
		{
			using var rsa = RSA.Create(2048);
			return rsa.ToXmlString(true);
		}
	}
}
