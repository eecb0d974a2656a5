// Replacement of the app's back-end service (APIDomains.BackEndDomain): /api/v1/... paths.
namespace StandIn
{
    public partial class StandInServer
    {
        void MapBackEnd()
        {
            Map("GET", "/api/v1/generic/validateuser", ValidateUser, bearer: true);
        }

        // GET /api/v1/generic/validateuser (Bearer): "true" for a user allowed to use the app, else 401.
        void ValidateUser(Call call)
        {
            if (call.User.allowed)
                call.Text("true");
            else
                call.Error(401, "not_authorized", call.User.catloginid + " may not use the app");
        }
    }
}
