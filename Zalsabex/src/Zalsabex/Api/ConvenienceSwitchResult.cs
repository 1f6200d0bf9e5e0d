/*
 * Carries whether a switch succeeded, plus a Reason string.
 */
namespace Zalsabex.Api
{
    public sealed class ConvenienceSwitchResult
    {
        public bool IsSuccess { get; set; }
        public string Reason { get; set; }
    }
}
