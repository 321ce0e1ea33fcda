/*
 * Message carries the reason when IsSuccess is false.
 */
namespace MovieMaker.OnlineConfigCheckService.DTO
{
    public class CheckResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
