/*
 * Wraps a constructible element as a game entity with its own identifier. Its category,
 * subcategory and display text are all read from that element.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class VaultItem : IGameEntity, ICategoryProvider
{
    public VaultItem(GameEntityGUID guid, ConstructibleElement constructibleElement)
    {
        this.GUID = guid;
        this.Constructible = constructibleElement;
    }

    public StaticString Category
    {
        get { return this.Constructible.Category; }
    }

    public ConstructibleElement Constructible { get; private set; }

    public GameEntityGUID GUID { get; private set; }

    /// <summary>
    /// The constructor does not set the owner, and it can be reassigned later.
    /// </summary>
    public GameEntityGUID Owner { get; set; }

    public StaticString SubCategory
    {
        get { return this.Constructible.SubCategory; }
    }

    public override string ToString()
    {
        return (string)this.Constructible.Name;
    }
}
