// Stand-in for AbRegistration.AbRegistrationFacade of the maker's AbRegistration library. Sign-in
// and registration are not rebuilt: no user is ever registered.
namespace AbRegistration
{
    public static class AbRegistrationFacade
    {
        /// <summary>The registered user's e-mail address; null, as no user is registered.</summary>
        public static string GetUserEmail()
        {
            return null;
        }
    }
}
