// Stand-in for Google's maps web API: filled in with the places data file.
using Microsoft.AspNetCore.Builder;

static class Places
{
    public static void Map(WebApplication app)
    {
    }
}
