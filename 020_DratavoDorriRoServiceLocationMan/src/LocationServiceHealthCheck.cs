/*
 * Checks the health of every registered Location Service instance and merges the results into one
 * tree. Test loads the servers, primary first and then by id, asks each one over the comm client
 * for its own checks, and records a call failure as a single Failed check. buildHealthChecksTree
 * then nests each non-healthy check under its instance by the dotted parts of its name. Each node
 * takes the worst status beneath it, and the root takes the worst of its children.
 */
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HealthCheckResult = Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking.HealthCheckResult;
using HealthCheckFrameworkResult = Dratavo.DorriRo.Framework.Client.Models.HealthCheckResult;

namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    public sealed class LocationServiceHealthCheck : IHealthCheck
    {
        private const string _type = "Location Service";

        public string Type => _type;

        private ILocationServiceClient Client { get; }

        private IServiceInstanceRepository ServiceInstanceRepository { get; }

        public LocationServiceHealthCheck(ILocationServiceClient client, IServiceInstanceRepository serviceInstanceRepository)
        {
            Client = client;
            ServiceInstanceRepository = serviceInstanceRepository;
        }

        public async Task<HealthCheckFrameworkResult> Test(string connectionString)
        {
            var servers = (await ServiceInstanceRepository.GetServers()).OrderBy(item => item.IsPrimary ? 0 : 1).ThenBy(item => item.Id);
            var results = new Dictionary<ServiceInstance, HealthCheck[]>();

            foreach (var server in servers)
            {
                try
                {
                    // A null checker, or null results, leaves the server out of the tree entirely
                    // rather than marking it failed.
                    var healthChecker = await Client.GetService<ILocationServiceHealthChecker>(server.Id);
                    if (healthChecker != null)
                    {
                        var publicResults = await healthChecker.Check();

                        if (publicResults != null)
                            results.Add(server, publicResults);
                    }
                }
                catch (Exception er)
                {
                    results.Add(server, new[] { new HealthCheck("api", _type, $"Failed to call for {_type} ({(server.IsPrimary ? "Primary" : "Secondary")} with id = {server.Id}) health checking via comm. ({er.Message})", HealthCheckResult.Failed) });
                }
            }

            // An empty result set means no server produced any results, so a single Failed node is
            // returned instead of a tree.
            return results.Any() ? buildHealthChecksTree(results) :
                new HealthCheckFrameworkResult
                {
                    Type = "api",
                    Name = _type,
                    Status = HealthStatus.Failed,
                    Message = "Failed to establish comm connection to any Location Service service for health checking."
                };
        }

        /// <summary>
        /// The caller guarantees at least one entry, so the root gains at least one child and the
        /// Results! at the end is non-null.
        /// </summary>
        private static HealthCheckFrameworkResult buildHealthChecksTree(IDictionary<ServiceInstance, HealthCheck[]> results)
        {
            var treeNode = new HealthCheckFrameworkResult
            {
                Type = "api",
                Name = _type,
                Status = HealthStatus.Healthy,
                Message = "Overall Location Service Instances Health",
            };

            // More than one responding instance adds a Warning sibling, which by itself makes the
            // root at least Warning.
            if (results.Count > 1)
            {
                var duplicatesNode = new HealthCheckFrameworkResult
                {
                    Type = "api",
                    Name = _type,
                    Status = HealthStatus.Warning,
                    Message = $"Too many ({results.Count}) running {_type} instances",
                };

                createResultsList(treeNode);
                ((List<HealthCheckFrameworkResult>)treeNode.Results).Add(duplicatesNode);
            }

            foreach (var serviceInstanceResult in results)
            {
                var serviceInstanceNode = new HealthCheckFrameworkResult
                {
                    Type = "api",
                    Name = _type,
                    Status = HealthStatus.Healthy,
                    Message = $"{_type} Health ({(serviceInstanceResult.Key.IsPrimary ? "Primary" : "Secondary")} with id = {serviceInstanceResult.Key.Id})"
                };

                createResultsList(treeNode);
                ((List<HealthCheckFrameworkResult>)treeNode.Results).Add(serviceInstanceNode);

                // Only non-healthy checks build nodes. A Degraded check still creates its path,
                // but getStatus keeps that path Healthy.
                var failedHealthChecks = serviceInstanceResult.Value.Where(result => result.Result != HealthCheckResult.Healthy);

                foreach (var healthCheck in failedHealthChecks)
                {
                    var currentNode = serviceInstanceNode;
                    // A larger HealthStatus value is treated as worse, so Math.Max keeps the worst
                    // status seen.
                    currentNode.Status = (HealthStatus)Math.Max(
                        (int)getStatus(healthCheck.Result),
                        (int)currentNode.Status
                    );

                    // Example: an Unhealthy check "Database.Connection" creates or reuses child
                    // "Database" and then grandchild "Connection", all raised to Warning. The leaf
                    // gets the check's message. An empty name leaves currentNode on the instance
                    // node, whose message is then overwritten.
                    var splitedType = healthCheck.Name.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    foreach (var name in splitedType)
                    {
                        // Lookup ignores case, so "database" and "Database" share one node.
                        var node = currentNode.Results?.FirstOrDefault(node => string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (node is null)
                        {
                            node = new HealthCheckFrameworkResult
                            {
                                Type = healthCheck.Type,
                                Name = name,
                                Status = getStatus(healthCheck.Result),
                                Message = $"Location Service {name} health"
                            };
                            createResultsList(currentNode);
                            (currentNode.Results as List<HealthCheckFrameworkResult>)?.Add(node);
                        }

                        node.Status = (HealthStatus)Math.Max(
                            (int)getStatus(healthCheck.Result),
                            (int)node.Status
                        );

                        currentNode = node;
                    }

                    currentNode.Message = healthCheck.Message;
                }
            }

            treeNode.Status = treeNode.Results!.Max(item => item.Status);
            return treeNode;
        }

        /// <summary>
        /// Degraded counts as Healthy, and Unhealthy as Warning. Failed and any other value become
        /// Failed.
        /// </summary>
        private static HealthStatus getStatus(HealthCheckResult status) => status switch
        {
            HealthCheckResult.Healthy => HealthStatus.Healthy,
            HealthCheckResult.Degraded => HealthStatus.Healthy,
            HealthCheckResult.Unhealthy => HealthStatus.Warning,
            _ => HealthStatus.Failed,
        };

        /// <summary>
        /// Creates the child list lazily. The callers cast Results to List, which holds only
        /// because it is created here.
        /// </summary>
        internal static void createResultsList(HealthCheckFrameworkResult treeNode)
        {
            if (treeNode.Results == null)
                treeNode.Results = new List<HealthCheckFrameworkResult>();
        }
    }
}
