namespace App.Updates;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

public sealed class UpdateView : UserControl, IComponentConnector
{
    private bool contentLoaded;

    public UpdateView()
    {
        this.InitializeComponent();
    }

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
        if (this.contentLoaded)
        {
            return;
        }
        this.contentLoaded = true;
        Uri uri = new Uri(StringLookup.qh(1046463182), UriKind.Relative);
        Application.LoadComponent(this, uri);
    }

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [DebuggerNonUserCode]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
        this.contentLoaded = true;
    }
}
