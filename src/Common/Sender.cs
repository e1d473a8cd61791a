/*
 * Plain data object describing a message sender by id, avatar path, user name and location.
 */
namespace SmartMonkey.Common
{
	public class Sender
	{
		public string Id {get;set;}
		public string AvatarPath {get;set;}
        public string UserName { get; set; }
		public string Location { get; set; }
	}
}
