namespace DalveFen.WebInterface.Helpers
{
	using System;
	using JWT.Algorithms;
	using JWT.Builder;
	using Microsoft.AspNetCore.Mvc;
	using Microsoft.AspNetCore.Mvc.Filters;
	using Microsoft.Extensions.Configuration;
	using Microsoft.Extensions.DependencyInjection;

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public class AuthorizeAttribute : Attribute, IAuthorizationFilter
	{
		public void OnAuthorization(AuthorizationFilterContext context)
		{
			var header = context.HttpContext.Request.Headers["Authorization"].ToString();
			if (!header.StartsWith("Bearer "))
			{
				context.Result = new UnauthorizedResult();
				return;
			}

			try
			{
				var configuration = context.HttpContext.RequestServices.GetRequiredService<IConfiguration>();
				using var rsa = CryptoHelper.GetRsaFromXml(configuration);
				JwtBuilder.Create()
						  .WithAlgorithm(new RS256Algorithm(rsa))
						  .MustVerifySignature()
						  .Decode(header.Substring("Bearer ".Length));
			}
			catch (Exception)
			{
				context.Result = new UnauthorizedResult();
			}
		}
	}
}
