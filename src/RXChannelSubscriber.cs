using System;
using Nirvana;
using System.Reactive;
using System.Reactive.Linq;
using System.Linq;

namespace GarnoNia.Nirvana.Samples
{
    public class RXChannelSubscriber
    {
                #region member variable declaration 
        private String url;
        private String channel;
                #endregion

                #region constructor
                /*
                 *  A constructor which takes two arguments and sets the class member
                 *  variables from the arguments
                 */
        public RXChannelSubscriber(String rname, String cname)
        {
            url = rname;
            channel = cname;
            // The constructor never returns until start() finishes, so the object is only usable
            // after the session has been opened, read until Enter and disposed.
            start();
        }
                #endregion

                #region Function start()
                /*
                 *  Function listens to messages on the channel with Observable pattern.
                 */
        void start()
        {
            using (Session s = new Session(url))
            {
                s.Initialize();

                IConsumer c = s.Topics.CreateConsumer(channel, null, 0, false);

                IObservable<IMessage> consumer = from o in (c.ToObservable()) select o.Message;
                consumer.Subscribe(ProcessMessage);       // Invoke to process a message from the channel asynchronously.
                // Blocks the main thread so the session stays open while messages arrive; once
                // Enter is pressed the using block disposes the session.
                Console.ReadLine();
                Console.WriteLine("Exiting the application");
            }
            
        }
             #endregion

                #region Function ProcessMessage
                /*
                 *  This function consumes the messages from the channel via delegate
                 */
        public void ProcessMessage(Object m)
        {
            // The cast throws InvalidCastException if the stream yields anything other than a
            // Message.
            Console.WriteLine("Message :" + ((Message)m).Id);
        }
        #endregion
                #region static void Main(string[] args)
        static void Main(string[] args)
        {

            // Requires two arguments, server address then channel name; with fewer, args indexing
            // throws IndexOutOfRangeException.
            new RXChannelSubscriber(args[0],args[1]);
        }
    #endregion
}
}
