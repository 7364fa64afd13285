/*
 * Runs the physics server end to end. A SweepAlgorithm is registered under the Sweep name, action
 * requests are sent with ProcessAsync, and their completion, progress and capability events are
 * collected into blocking queues that each test reads with a timeout. The server is a singleton,
 * so each test calls NewServer before sending anything. A LevelRequest attached to the sweep is
 * copied into the algorithm through CopySettings. Execute then reports 50% progress with the level
 * and completes with twice the level. Hold keeps a run going until it is aborted, and Throw makes
 * it fail.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Agilent.Cdf.Api.Physics;
using Agilent.Cdf.Api.Physics.Client;
using Agilent.Cdf.Api.Physics.Server;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    public class PhysicsTests
    {
        static readonly RequestName Sweep = new RequestName("Sweep");

        class LevelSettings : ISettings
        {
            public int Level;
            /// <summary>
            /// Equality by Level lets two settings snapshots of the same request be compared by
            /// value.
            /// </summary>
            public override bool Equals(object obj) { return obj is LevelSettings && ((LevelSettings)obj).Level == Level; }
            public override int GetHashCode() { return Level; }
        }

        class LevelRequest : DataRequest
        {
            public int Level;
            public LevelRequest() : base(new RequestName("Level")) { }
            /// <summary>
            /// Each read returns a new snapshot of the current Level.
            /// </summary>
            public override ISettings Settings { get { return new LevelSettings { Level = Level }; } }
        }

        class SweepRequest : ActionRequest
        {
            public SweepRequest(RequestName name) : base(name) { }
            /// <summary>
            /// The sweep carries no settings of its own; its data comes from the attached
            /// LevelRequest.
            /// </summary>
            public override ISettings Settings { get { return null; } }
        }

        /// <summary>Reports progress, waits while Hold is set, then completes with twice the level.</summary>
        class SweepAlgorithm : Algorithm
        {
            /// <summary>
            /// Volatile because the test thread sets it while Execute polls it on another thread.
            /// </summary>
            public volatile bool Hold;
            public bool Throw;
            public int Preexecutes;
            public List<int> Levels = new List<int>();
            int m_level;

            /// <summary>
            /// Counts preparations: repeats with unchanged data add none, and changed settings add
            /// one more.
            /// </summary>
            public override void Preexecute(RequestSet requestSet) { base.Preexecute(requestSet); Preexecutes++; }
            protected override void CopySettings(IDataRequest dataRequest)
            {
                LevelRequest level = dataRequest as LevelRequest;
                // Other data request types are ignored, and the last level is kept.
                if (level != null) m_level = level.Level;
            }
            public override void Execute()
            {
                if (Throw) throw new ApplicationException("broken");
                Levels.Add(m_level);
                // The 50% progress event carries the level as its partial result and is tagged
                // with the ticket of the request being served.
                PhysicsServer.Instance.NotifyProgressChange(new PhysicsIncrementalResultsChangedEventArgs(50, m_level, TicketOfReferredRequest));
                while (Hold)
                {
                    // While held, the loop checks for abort or suspend every 5 ms and returns
                    // without a completion when asked to.
                    if (CheckAbortSuspend()) return;
                    Thread.Sleep(5);
                }
                // For level 3 the completion result is 6.
                PhysicsServer.Instance.NotifyCompletion(new PhysicsWorkerCompletedEventArgs(m_level * 2, null, false, TicketOfReferredRequest));
            }
        }

        /// <summary>
        /// Handlers add to these queues from whichever thread raises the events; tests take from
        /// them with timeouts.
        /// </summary>
        readonly BlockingCollection<PhysicsWorkerCompletedEventArgs> m_done = new BlockingCollection<PhysicsWorkerCompletedEventArgs>();
        readonly BlockingCollection<PhysicsIncrementalResultsChangedEventArgs> m_progress = new BlockingCollection<PhysicsIncrementalResultsChangedEventArgs>();
        readonly BlockingCollection<PhysicsWorkerCompletedEventArgs> m_capability = new BlockingCollection<PhysicsWorkerCompletedEventArgs>();

        /// <summary>A fresh server (the singleton is disposed) with the algorithm registered, as instrument code does at its start.</summary>
        SweepAlgorithm NewServer()
        {
            PhysicsServer.Instance.Dispose();
            SweepAlgorithm algorithm = new SweepAlgorithm();
            Hashtable algorithms = new Hashtable();
            // The table maps a request name to its algorithm, so Sweep requests reach this
            // instance.
            algorithms[Sweep] = algorithm;
            PhysicsServer.Instance.AddAlgorithms(algorithms);
            return algorithm;
        }

        T Watch<T>(T request) where T : ActionRequest
        {
            // All watched requests feed the same queues, so tests must take events in the order
            // they expect them.
            request.CompletedEvent += (s, e) => m_done.Add(e);
            request.ProgressChangedEvent += (s, e) => m_progress.Add(e);
            request.CapabilityChangedEvent += (s, e) => m_capability.Add(e);
            return request;
        }

        static T Next<T>(BlockingCollection<T> events) where T : class
        {
            T item;
            // Waits up to 5 s and fails the test with "no event" if nothing arrives.
            Assert.True(events.TryTake(out item, 5000), "no event");
            return item;
        }

        static bool None<T>(BlockingCollection<T> events) where T : class
        {
            T item;
            // True when nothing arrives within 200 ms.
            return !events.TryTake(out item, 200);
        }

        [Fact]
        public void CapabilityRequestListsRegisteredNames_AndCapabilityReadyKeepsEventsFlowing()
        {
            NewServer();
            RequestCapabilityActionRequest request = Watch(new RequestCapabilityActionRequest());

            // A capability notification reaches the watched request's capability event even before
            // any request has run.
            PhysicsServer.Instance.NotifyCapabilityReady(new PhysicsWorkerCompletedEventArgs("ready", null, false, new Ticket()));
            Assert.Equal("ready", Next(m_capability).Result);

            request.ProcessAsync();
            // The list holds the registered Sweep name and the built-in capability action, and
            // QueryCapability returns the same list without waiting for an event.
            RequestCapability capability = (RequestCapability)Next(m_done).Result;
            Assert.Contains(Sweep, capability.RequestNames);
            Assert.Contains(RequestName.RequestCapabilityAction, capability.RequestNames);
            Assert.Contains(Sweep, ((RequestCapability)request.QueryCapability()).RequestNames);
        }

        [Fact]
        public void ActionRequestCompletesWithProgress_RepeatsWithoutPreexecute_AndAborts()
        {
            SweepAlgorithm algorithm = NewServer();
            LevelRequest level = new LevelRequest { Level = 3 };
            SweepRequest sweep = Watch(new SweepRequest(Sweep));
            sweep.AddDataRequest(level);

            sweep.ProcessAsync();
            PhysicsIncrementalResultsChangedEventArgs progress = Next(m_progress);
            Assert.Equal(50, progress.ProgressPercentage);
            Assert.Equal(3, progress.IncrementalResults);
            PhysicsWorkerCompletedEventArgs done = Next(m_done);
            Assert.Equal(6, done.Result);
            Assert.Equal(sweep.Id, done.UserState);

            // A repeat with unchanged data completes with 6 again, and Preexecute still counts one
            // call.
            sweep.ProcessAsync();
            Assert.Equal(6, Next(m_done).Result);
            Assert.Equal(1, algorithm.Preexecutes);

            algorithm.Hold = true;
            sweep.ProcessAsync("second");
            // The first take is the progress left over from the repeat run. The second is the held
            // run's progress, which shows the algorithm is inside its hold loop before Abort is
            // called.
            Next(m_progress);
            Next(m_progress);
            sweep.Abort("second");
            done = Next(m_done);
            Assert.True(done.Cancelled);
            // The cancelled completion carries the submission id given to ProcessAsync and Abort.
            Assert.Equal("second", done.UserState.SubmissionId);
        }

        [Fact]
        public void DataRequestModifiedWhileQueued_RunsWithNewSettings_AfterResume()
        {
            SweepAlgorithm algorithm = NewServer();
            // Suspending first keeps both submissions queued, so the level change below happens
            // before either of them runs.
            ActionRequest.Suspend();
            LevelRequest level = new LevelRequest { Level = 1 };
            SweepRequest sweep = Watch(new SweepRequest(Sweep));
            sweep.AddDataRequest(level);

            sweep.ProcessAsync();
            level.Level = 2;
            sweep.ProcessAsync();
            // While suspended, no completion arrives within 200 ms.
            Assert.True(None(m_done));

            ActionRequest.Resume();
            // After Resume the first run uses level 1 and gives 2, and the second uses level 2 and
            // gives 4. The changed settings cause a second Preexecute.
            Assert.Equal(2, Next(m_done).Result);
            Assert.Equal(4, Next(m_done).Result);
            Assert.Equal(new[] { 1, 2 }, algorithm.Levels);
            Assert.Equal(2, algorithm.Preexecutes);
        }

        [Fact]
        public void ReserveRefusesTheRequestUntilUnreserve()
        {
            NewServer();
            SweepRequest sweep = Watch(new SweepRequest(Sweep));

            // Reserving raises a capability event whose list lacks Sweep. While reserved, a run
            // completes with an error and QueryCapability throws.
            sweep.Reserve();
            Assert.DoesNotContain(Sweep, ((RequestCapability)Next(m_capability).Result).RequestNames);
            sweep.ProcessAsync();
            Assert.Equal("The request is reserved.", Next(m_done).Error.Message);
            Assert.Throws<KeyNotFoundException>(() => sweep.QueryCapability());

            // Unreserving raises a capability event that lists Sweep again, and the next run
            // completes without error.
            sweep.Unreserve();
            Assert.Contains(Sweep, ((RequestCapability)Next(m_capability).Result).RequestNames);
            sweep.ProcessAsync();
            Assert.Null(Next(m_done).Error);
        }

        [Fact]
        public void UnregisteredAndFailingAlgorithmsAnswerWithErrors()
        {
            SweepAlgorithm algorithm = NewServer();
            SweepRequest unknown = Watch(new SweepRequest(new RequestName("Unknown")));
            // An unregistered name completes with an error event instead of throwing from
            // ProcessAsync.
            unknown.ProcessAsync();
            Assert.Equal("The request is not registered", Next(m_done).Error.Message);

            algorithm.Throw = true;
            SweepRequest sweep = Watch(new SweepRequest(Sweep));
            sweep.ProcessAsync();
            // A throwing Execute reports the exception both on the completion and on the
            // capability event.
            Assert.Equal("broken", Next(m_done).Error.Message);
            Assert.Equal("broken", Next(m_capability).Error.Message);

            algorithm.Throw = false;
            // After the failure the next run completes with InvalidOperationException. Execute
            // never reaches Levels.Add in either run, so the list stays empty.
            sweep.ProcessAsync("again");
            Assert.IsType<InvalidOperationException>(Next(m_done).Error);
            Assert.Empty(algorithm.Levels);
            // The singleton is disposed here as well, so no failed server remains for later tests.
            PhysicsServer.Instance.Dispose();
        }
    }
}
