/*
 * Pairs an order with the outcome of posting it: each construction stamps the order with the next
 * number from a counter shared by all tickets, and Raise records the response, marks the ticket
 * raised and notifies the optional handler.
 */
using System;
using Cyrotor.Unity.Game.Orders;

public class Ticket
{
    private static ulong counter = 0ul;

    public Ticket(Order order)
    {
        Order = order;
        // Pre-increments, so after a reset to 0 the first ticket gets 1, and ResetCounter(10)
        // makes the next one 11.
        Order.TicketNumber = (ulong) (counter = counter+1);
        PostOrderResponse = PostOrderResponse.Unknown;
    }

        public Ticket(Order order, EventHandler<TicketRaisedEventArgs> eventHandler)
            : this(order)
        {
            EventHandler = eventHandler;
        }

        public bool Raised { get; private set; }
        public PostOrderResponse PostOrderResponse { get; set; }
        public Order Order { get; set; }
        private EventHandler<TicketRaisedEventArgs> EventHandler { get; set; }

        /// <summary>
        /// Forces the counter reset.
        /// </summary>
        public static void ResetCounter(ulong value = 0)
        {
            counter = value;
        }

        public void Raise(PostOrderResponse response)
        {
            Raised = true;
            PostOrderResponse = response;
            // Without a handler, Raise only updates state.
            if (EventHandler != null)
            {
                EventHandler(this, new TicketRaisedEventArgs(Order, response));
            }
        }
    }
