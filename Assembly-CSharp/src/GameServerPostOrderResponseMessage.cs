/*
 * Reply that pairs an order with the result of posting it. The order is packed by type name
 * followed by its own data, and the result is then written as an int. Unpack rebuilds the order
 * through reflection without a constructor and casts the int back to PostOrderResponse.
 */
#region Using Directives
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using System;
using System.Runtime.Serialization;
#endregion

public class GameServerPostOrderResponseMessage : GameServerMessage {
    public GameServerPostOrderResponseMessage()
        : base(GameServerMessageID.PostOrderResponse) {
    }
    public GameServerPostOrderResponseMessage(Order order, PostOrderResponse result)
        : base(GameServerMessageID.PostOrderResponse) {
        this.Order = order;
        this.Response = result;
    }

    public Order Order { get; private set; }
    public PostOrderResponse Response { get; private set; }

    #region Overrides
    protected override void Pack(BinaryWriter writer) {
        base.Pack(writer);
        if (this.Order != null) {
            var assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
            writer.Write(assemblyQualifiedName);
            if (!string.IsNullOrEmpty(assemblyQualifiedName))
                this.Order.Pack(writer);
        } else
            writer.Write(string.Empty);

        // The result follows the order data, so Unpack can read it only after the order's bytes
        // are consumed.
        writer.Write((int)this.Response);
    }

    protected override void Unpack(BinaryReader reader) {
        base.Unpack(reader);
        var assemblyQualifiedName = reader.ReadString();
        // An empty name means no order was sent, so Order stays null and the next value read is
        // the result.
        if (!string.IsNullOrEmpty(assemblyQualifiedName)) {
            try {
                var orderType = Type.GetType(assemblyQualifiedName);
                if (orderType != null && typeof(Order).IsAssignableFrom(orderType)) {
                    // GetUninitializedObject skips every constructor, so the order's fields are
                    // set only by its Unpack.
                    this.Order = FormatterServices.GetUninitializedObject(orderType) as Order;
                    if (this.Order != null)
                        this.Order.Unpack(reader);
                }
            } catch {
                // Order is cleared before rethrowing so a failed read never exposes a half-built
                // order.
                this.Order = null;
                throw;
            }
        }
        this.Response = (PostOrderResponse)reader.ReadInt32();
    }
    #endregion
}
