namespace DeltaMasterApp.Mvx.Core.ViewModels.Common
{
}
