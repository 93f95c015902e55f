/*
 * Reads the current area of patrol and records patrol log start, end and event entries, all as GET
 * requests through ApiClient.PerformAsync. The area lookup falls back to "Statewide" when the
 * reply is blank, the parsed name is null, or anything throws. The three logging methods discard
 * the reply and swallow exceptions, so they never report failure to their callers.
 */
using System;
using System.Threading.Tasks;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server.Helpers;
using Solvario.Fivem.Core.Models;

namespace Solvario.Fivem.Core.Framework.Server.Api
{
    public static class PatrolService
    {
        public static async Task<string> GetAopForServer(string serviceName)
        {
            try
            {
                // The service name is inserted as given. An empty name gives "servers/aop/".
                string url = $"servers/aop/{serviceName}";
                string res = await ApiClient.PerformAsync(url, "GET", "");
                if (!String.IsNullOrWhiteSpace(res))
                {
                    AreaOfPatrol aop = Json.Parse<AreaOfPatrol>(res);
                    // If the parser returns null, reading Name throws a NullReferenceException,
                    // which the catch below also turns into "Statewide".
                    return aop.Name ?? "Statewide";
                }
                return "Statewide";
            } catch
            {
                return "Statewide";
            }
        }

        public static async Task AddPatrolLogEvent(int userId, int characterId, string serviceName)
        {
            try
            {
                // The ids and service name are all carried in the path in this order, with no
                // body.
                var url = $"cad/patrol/logs/addEvent/{userId}/{characterId}/{serviceName}";
                await ApiClient.PerformAsync(url);
            } catch
            {
                return;
            }
        }


        public static async Task StartPatrolLog(int userId, string serviceName)
        {
            try
            {
                string url = $"cad/patrol/logs/start/{userId}/{serviceName}";
                // Start and end differ only in the path segment. Both are keyed by user id and
                // service name.
                await ApiClient.PerformAsync(url);
            } catch
            {
                return;
            }
        }


        public static async Task EndPatrolLog(int userId, string serviceName)
        {
            try
            {
                string url = $"cad/patrol/logs/end/{userId}/{serviceName}";
                // Any failure is swallowed, so a missing end entry is not reported to the caller.
                await ApiClient.PerformAsync(url);
            } catch
            {
                return;
            }
        }
    }
}
