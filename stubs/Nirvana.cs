// Stand-in for the Nirvana client library and its realm server, which can't be had here.
// A realm is a folder (the session URL is its path), a channel is a file in it, and each
// line of that file is one event published on the channel, its id the line's number from 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;

namespace Nirvana
{
    public interface IMessage
    {
    }

    public class Message : IMessage
    {
        public long Id { get; }

        public Message(long id)
        {
            Id = id;
        }
    }

    // One event that a consumer delivers.
    public class ConsumerEvent
    {
        public IMessage Message { get; }

        public ConsumerEvent(IMessage message)
        {
            Message = message;
        }
    }

    public class Session : IDisposable
    {
        internal readonly String url;
        internal readonly CancellationTokenSource closed = new CancellationTokenSource();

        public Topics Topics { get; private set; }

        public Session(String url)
        {
            this.url = url;
        }

        // Opens the realm's channels to consumers.
        public void Initialize()
        {
            Topics = new Topics(this);
        }

        // Closes the session; its consumers stop reading.
        public void Dispose()
        {
            closed.Cancel();
        }
    }

    public class Topics
    {
        private readonly Session session;

        public Topics(Session session)
        {
            this.session = session;
        }

        // Opens the channel's file so that other programs may still append to it.
        public IConsumer CreateConsumer(String channel, Object filter, int start, bool durable)
        {
            FileStream file = new FileStream(Path.Combine(session.url, channel), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new Consumer(new StreamReader(file), session.closed.Token);
        }
    }

    public interface IConsumer
    {
        IObservable<ConsumerEvent> ToObservable();
    }

    public class Consumer : IConsumer
    {
        private readonly StreamReader reader;
        private readonly CancellationToken closed;

        public Consumer(StreamReader reader, CancellationToken closed)
        {
            this.reader = reader;
            this.closed = closed;
        }

        // Delivers the channel's events on a thread of its own.
        public IObservable<ConsumerEvent> ToObservable()
        {
            return Read().ToObservable(NewThreadScheduler.Default);
        }

        // Yields one event a line, then waits for lines appended later until the session closes.
        private IEnumerable<ConsumerEvent> Read()
        {
            using (reader)
            {
                long id = 0;
                while (!closed.IsCancellationRequested)
                {
                    if (reader.ReadLine() == null)
                    {
                        closed.WaitHandle.WaitOne(100);
                    }
                    else
                    {
                        yield return new ConsumerEvent(new Message(id++));
                    }
                }
            }
        }
    }
}
