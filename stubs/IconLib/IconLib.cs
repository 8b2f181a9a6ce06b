// Stand-in for the IconLib library (namespace System.Drawing.IconLib). Placeholder until its own issue.
using System.Collections;
using System.Collections.Generic;

namespace System.Drawing.IconLib;

public class MultiIcon : IEnumerable<SingleIcon>
{
    public void Load(string path) => throw new NotImplementedException();

    public IEnumerator<SingleIcon> GetEnumerator() => throw new NotImplementedException();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class SingleIcon : IEnumerable<IconImage>
{
    public IEnumerator<IconImage> GetEnumerator() => throw new NotImplementedException();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class IconImage
{
    public Size Size => throw new NotImplementedException();

    public int PixelBitCount => throw new NotImplementedException();

    public Bitmap Image => throw new NotImplementedException();

    public Bitmap Transparent => throw new NotImplementedException();
}
