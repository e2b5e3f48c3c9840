/*
 * Adds an audit read to IAuditCache that gives null, not an error, when the audit is not cached.
 * Only KeyNotFoundException is replaced; any other failure still reaches the subscriber as an
 * error.
 */
using Akavache;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using IdentityModel;
using Nito.AsyncEx;
using Polly;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Caltevia.Manager.Mobile.Cache
{
    public static class AuditCacheExtensions
    {
        public static IObservable<AuditData> GetAuditOrDefault(this IAuditCache cache, Guid customerId, long auditId)
        {
            return cache.GetAudit(customerId, auditId)
                .Catch<AuditData, KeyNotFoundException>(ex =>
                {
                    return Observable.Return((AuditData)null);
                });
        }
    }
}
