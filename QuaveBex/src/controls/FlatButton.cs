using System.Windows.Controls;

namespace QuaveBex.controls;

/// <summary>
/// The settings page's button. FlatButton and ImprovedFlatButton are one button under two names,
/// so a handler casting to ImprovedFlatButton accepts either.
/// </summary>
public class ImprovedFlatButton : Button
{
}

public class FlatButton : ImprovedFlatButton
{
}
