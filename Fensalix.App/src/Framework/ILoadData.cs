/*
 * Declares a single parameterless LoadData method that returns nothing.
 */
namespace Fensalix.App.Framework {
    public interface ILoadData {
        void LoadData();
    }
}
