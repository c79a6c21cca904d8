namespace garrazo.My
{
    /// <summary>
    /// Visual Basic's default form instance, which the conversion to C# left out: one Form1, created on
    /// first use and anew once disposed.
    /// </summary>
    internal static class MyProject
    {
        internal static class Forms
        {
            private static Form1 _Form1;

            public static Form1 Form1
            {
                get
                {
                    if (_Form1 == null || _Form1.IsDisposed)
                        _Form1 = new Form1();
                    return _Form1;
                }
            }
        }
    }
}
