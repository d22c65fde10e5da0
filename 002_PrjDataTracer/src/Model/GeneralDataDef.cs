/*
 * Declares an empty internal class, GeneralDataDef, that holds no members or behaviour and only
 * carries a code-analysis suppression for the rule on namespaces with few types.
 */
using System.Windows;
using System.Windows.Controls;
using Prj_DataTracer.Model;
using OscilloscopeBase.General;
using OscilloscopeBase.Communication;
using System.Windows.Controls.Primitives;
using OscilloscopeBase.CustomizedException;
using OscilloscopeBase.Utilities;
using Microsoft.Win32;
using OscilloscopeBase;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Resources;

namespace Prj_DataTracer.Model
{
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "This file is contain a class to avoid the problem of typecast.")]
    class GeneralDataDef
    {
    }
}
