/*
 * Records usage messages by passing each one to the local repository's AddUsageLog and awaiting
 * it. ConfigureAwait(false) lets the continuation run off the caller's context.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Services
{
    public class GMUsageLogger : IUsageLogging
    {
        LocalRepository repository;

        public GMUsageLogger(LocalRepository repository)
        {
            this.repository = repository;
        }

        public async Task LogUsageData(UsageLogMessage message)
        {
            await this.repository.AddUsageLog(message)
                      .ConfigureAwait(false);
        }
    }
}
