// Stand-in for the maker's API framework, which no registry serves: the members this library uses.
namespace GALREVAN.Framework.ApiUtils.Responses
{
    public class Response
    {
        public bool IsSuccess { get; set; }
        public string? Message { get; set; }
        public object? Data { get; set; }
    }
}
