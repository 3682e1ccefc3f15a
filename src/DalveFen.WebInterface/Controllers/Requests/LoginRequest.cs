namespace DalveFen.WebInterface.Controllers.Requests
{
	public class LoginRequest
	{
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
