// Stand-in for Obvozo.Fundamental (no registry serves it): runs jobs one after another on a worker,
// retrying a job that returns false after the retry interval until it returns true.
using Microsoft.Extensions.Logging;

namespace Obvozo.Fundamental
{
    public class JobQueue
    {
        private readonly ILogger logger;
        private readonly int retryMs;
        private readonly LinkedList<Func<bool>> jobs = new();
        private bool running;

        public JobQueue(ILoggerFactory loggerFactory, int retryMs)
        {
            logger = loggerFactory.CreateLogger<JobQueue>();
            this.retryMs = retryMs;
        }

        public void AddJob(Func<bool> job)
        {
            lock (jobs)
            {
                jobs.AddLast(job);
                if (!running)
                {
                    running = true;
                    Task.Run(Work);
                }
            }
        }

        public void Clear()
        {
            lock (jobs)
            {
                jobs.Clear();
            }
        }

        private async Task Work()
        {
            while (true)
            {
                Func<bool> job;
                lock (jobs)
                {
                    if (jobs.Count == 0)
                    {
                        running = false;
                        return;
                    }

                    job = jobs.First.Value;
                }

                bool done;
                try { done = job(); }
                catch (Exception e) { logger.LogWarning(e, "Job failed"); done = false; }

                if (done)
                {
                    lock (jobs)
                    {
                        // Clear may have emptied the queue while the job ran.
                        if (jobs.First?.Value == job)
                        {
                            jobs.RemoveFirst();
                        }
                    }
                }
                else
                {
                    logger.LogDebug("Retrying job in {RetryMs} ms", retryMs);
                    await Task.Delay(retryMs).ConfigureAwait(false);
                }
            }
        }
    }
}
