using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Rendering
{
    using Protocols;
    using Statistics;

    class GenerationWorker
    {

        GameContext context;

        ConcurrentQueue<ulong> seeds;

        MapGenerator generator;

        Action refill;

        Task task;

        public ulong FinalStage;

        private ulong stopStage;

        public void Start() {
            task.Start();
        }

        public void Wait2() {
            task.Wait();
        }

        public Boolean IsRunning() {
            return task.Status == TaskStatus.Running;
        }

        public GenerationWorker(MapGenerator queue, ConcurrentQueue<ulong> stepsToVisit, Action iterator)
        {
            generator = queue;
            refill = iterator;
            seeds = stepsToVisit;
            task = new Task(this.WorkLoop);

            context = GameContext.GetCurrent();
        }

        /// <summary>
        /// Workers pull turn numbers from a shared queue that doubles in range each time it runs
        /// dry. The lowest turn that connects a path wins, so the result does not depend on thread
        /// timing.
        /// </summary>
        public static MapGenerator RunParallel(int workerCount, Func<MapGenerator> factory) {

            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();

            var hashL = new GenerationWorker[workerCount];
            var statesToVisit = new ConcurrentQueue<ulong>();

            ulong c = 1;

            Action increaseSpace = () => {

                lock (statesToVisit)
                {
                    if (statesToVisit.Count > 0)
                    {
                        return;
                    }

                    // For example, with c = 4 this adds turns 4 to 7 and sets c to 8; the ranges
                    // never overlap.
                    for (var i = c; i < 2 * c; i++)
                    {
                        statesToVisit.Enqueue(i);
                    }
                    // The lock and the empty check make sure only one worker refills the queue, so
                    // no range is added twice.
                    c *= 2;
                }
            };

            //First thread will get to do initialization
            increaseSpace.Invoke();

            for (var i = 0; i < workerCount; i++)
            {
                var queue = factory.Invoke();

                // Worker i starts at turn i before it first pulls from the queue.
                queue.Turn = (ulong)i;

                hashL[i] = new GenerationWorker(queue, statesToVisit, increaseSpace);
                hashL[i].Start();
            }

            // This waits only until one worker finishes normally, and then the lowest final stage
            // among finished workers is chosen.
            WhenAllSafe(hashL.Select(i => i.task)).Wait();

            // Min throws if no worker has a nonzero final stage yet.
            ulong min = hashL.Select(i => i.FinalStage).Where(stage => stage != 0).Min();

            foreach (var i in hashL)
            {
                // Workers on higher turns stop, and those still on lower turns run on, because
                // they could still find an earlier result.
                i.SetStopStage(min);
            }

            foreach (var i in hashL)
            {
                i.Wait2();
            }

            MapGenerator actual = null;

            try
            {
                // All workers have stopped by now, so picking the lowest stage is final.
                actual = hashL.Where(i => i.FinalStage != 0).OrderBy(i => i.FinalStage).First().generator;

                watch.Stop();

                Log.Write(String.Format("MapGen Took={0}", watch.Elapsed), Log.LogLevel.Info);

                Log.Write(String.Format("Stage Counter {0}:{1}", actual.Turn, actual.Tick()), Log.LogLevel.Info);

                var oldestFinal = actual.Turn;
                var oldestStep = actual.Tick();
                var latestFinal = actual.Tick();
                // Runs at most 300 more path attempts on the winner and stops early once the
                // minimum cost is met.
                for (var i = 0; i < 300; i++) {
                    if (actual.TryConnectPath()) {
                        latestFinal = actual.Tick();
                        if (actual.MeetsMinimumCost()) {
                            break;
                        }
                    }
                }

                var newestFinal = actual.Turn;

                Log.Write(String.Format("Final Stage Counter {0}:{1}", actual.Turn, latestFinal), Log.LogLevel.Info);

                if(GameApp.Network != null)
                    GameApp.Network.ReportGeneration(actual.Seed(),actual.Settings(),watch.ElapsedMilliseconds,oldestFinal,oldestStep,newestFinal,latestFinal);
            }
            catch (Exception e)
            {
                CrashHandler.ReportCrash(e, actual);
            }

            return actual;
        }

        void SetStopStage(ulong value) {
            stopStage = value;
        }

        /// <summary>
        /// Completes as soon as any task completes normally, and fails only when every task has
        /// failed.
        /// </summary>
        public static Task WhenAllSafe(IEnumerable<Task> tasks) {

            var failEarly = tasks.ToList();

            var action = new TaskCompletionSource<bool>();

            int c = failEarly.Count;
            foreach (var i in failEarly)
            {
                var current = i;
                // The counter is captured by all the continuations and decremented with
                // Interlocked, so exactly one continuation sees zero.
                current.ContinueWith(x =>
                {
                    if (current.Status == TaskStatus.RanToCompletion)
                        action.TrySetResult(true);
                    else if (Interlocked.Decrement(ref c) == 0)
                        action.SetException(new AggregateException(tasks.SelectMany(j => j.Exception.InnerExceptions)));
                });
            }
            return action.Task;
        }

        public void WorkLoop(){

            context.MakeCurrent();
            
            FinalStage = 0;

            try
            {
                if (stopStage != 0)
                    return;

                while (true)
                {
                    if (generator.AdvanceTurn())
                    {
                        generator.SetTick(0);

                        for (var i = 0; i < 100; i++)
                        {
                            if (generator.TryConnectPath())
                            {
                                // A path found on a turn past the stop stage is discarded, because
                                // a lower turn has already won.
                                if (stopStage > 0 && stopStage < generator.Turn)
                                    return;

                                Log.Write("End", Log.LogLevel.Info);

                                FinalStage = generator.Turn;

                                return;
                            }
                        }

                        if (stopStage != 0)
                            return;
                    }
                    else
                    {
                        if (stopStage != 0)
                            return;

                        // The worker spins, refilling the queue, until it gets a turn. The turn is
                        // written straight into the generator.
                        while (!seeds.TryDequeue(out generator.Turn))
                        {
                            refill();
                        }

                        if (stopStage != 0)
                            return;
                    }
                }
            }
            catch (Exception e) {

                CrashHandler.ReportCrash(e, generator);
            }
        }

    }
}
