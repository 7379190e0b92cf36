// Stand-in for the Humbaba.Authorization library: a data class's rights are the attributes it carries.
// Signing users in is not rebuilt.
namespace Humbaba.Authorization.Services
{
    public class AuthorizeResult
    {
        public bool Success { get; init; }
    }

    public interface IHumbabaAuthorizationService
    {
        Task<AuthorizeResult> Authorize<T, TAttribute>() where TAttribute : Attribute;
    }

    public class HumbabaAuthorizationService : IHumbabaAuthorizationService
    {
        public Task<AuthorizeResult> Authorize<T, TAttribute>() where TAttribute : Attribute
        {
            return Task.FromResult(new AuthorizeResult { Success = typeof(T).IsDefined(typeof(TAttribute), true) });
        }
    }
}
