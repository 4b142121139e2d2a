/*
 * Contract for an authorization entry with a string Id and an integer Type.
 */
using System;

namespace Fly.Common.WorkFlow
{
    internal interface IAuthorization
    {
        string Id { get; set; }
        int Type { get; set; }
    }
}
