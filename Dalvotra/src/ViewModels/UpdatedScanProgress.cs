/*
 * Callback that passes one integer Progress value to subscribed handlers.
 */
using System;
namespace Dalvotra.ViewModels
{
    public delegate void UpdatedScanProgress(int Progress);
}
