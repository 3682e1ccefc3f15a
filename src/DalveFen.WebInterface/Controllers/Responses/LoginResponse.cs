namespace DalveFen.WebInterface.Controllers.Responses
{
	public class LoginResponse
	{
		public string Token { get; set; }
	}
}
