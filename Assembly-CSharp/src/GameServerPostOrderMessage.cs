/*
 * Moves an order through a byte stream preceded by its runtime type name, so the receiving side
 * can rebuild the exact Order subtype. Unpack resolves the name to a type. It then creates the
 * order without running a constructor and lets the order read its own fields from the stream.
 */
#region Using Directives
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using System;
using System.Runtime.Serialization;
#endregion

public class GameServerPostOrderMessage : GameServerMessage {
    public GameServerPostOrderMessage()
        : base(GameServerMessageID.PostOrder) {
    }
    public GameServerPostOrderMessage(Order order)
        : base(GameServerMessageID.PostOrder) {
        this.Order = order;
    }

    public Order Order { get; private set; }

    #region Overrides
    protected override void Pack(BinaryWriter writer) {
        base.Pack(writer);
        // When there is no order, an empty name is written, and Unpack treats it as no order and
        // reads no order data.
        if (this.Order != null) {
            var assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
            writer.Write(assemblyQualifiedName);
            if (!string.IsNullOrEmpty(assemblyQualifiedName))
                this.Order.Pack(writer);
        } else
            writer.Write(string.Empty);
    }

    protected override void Unpack(BinaryReader reader) {
        base.Unpack(reader);
        var assemblyQualifiedName = reader.ReadString();
        if (!string.IsNullOrEmpty(assemblyQualifiedName)) {
            try {
                var orderType = Type.GetType(assemblyQualifiedName);
                // A name that is unresolvable or not an Order subtype leaves Order null and skips
                // reading its data.
                if (orderType != null && typeof(Order).IsAssignableFrom(orderType)) {
                    this.Order = FormatterServices.GetUninitializedObject(orderType) as Order;
                    if (this.Order != null)
                        this.Order.Unpack(reader);
                }
            } catch {
                // Order is reset before the exception propagates, so a failed read leaves no
                // partly filled order.
                this.Order = null;
                throw;
            }
        }
    }
    #endregion
}
