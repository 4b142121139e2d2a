/*
 * Two log categories, Sys and User, with values 0 and 1.
 */
namespace Fly.Log
{
    enum LogType
    {
        Sys ,User
    }
}
