namespace Bralavia.Core.Infrastructure.DataAccess.Interfaces.Base
{
    /// <summary>Base of the entities</summary>
    public abstract class Model
    {
    }
}
