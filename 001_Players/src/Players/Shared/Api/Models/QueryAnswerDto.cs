/*
 * Body that DeviceQueryAnswer posts to answer a device command.
 */
namespace Players.Shared.Api.Models
{
    public class QueryAnswerDto
    {
        public string Response { get; set; }
    }
}
