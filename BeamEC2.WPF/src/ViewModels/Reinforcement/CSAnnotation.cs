/*
 * Defines an immutable 2D point and an immutable annotation. The annotation pairs an
 * AnnotationLine with the name of the property it labels, that property's value and a read-only
 * flag.
 */
namespace BeamEC2.WPF.ViewModels.Reinforcement;

public readonly struct CSPoint
{
    public CSPoint(float x, float y)
    {
        X = x;
        Y = y;
    }

    public float X { get; }
    public float Y { get; }

    /// <summary>
    /// Doubled braces are literal braces, so CSPoint(3, 4) prints "{3,4}".
    /// </summary>
    public override string ToString() => $"{{{X},{Y}}}";
}

public readonly struct CSAnnotation
{
    public CSAnnotation(AnnotationLine annotationLine, string property, double propertyValue, bool isReadOnly = false)
    {
        AnnotationLine = annotationLine;
        Property = property;
        PropertyValue = propertyValue;
        IsReadOnly = isReadOnly;
    }

    public AnnotationLine AnnotationLine { get; }
    public string Property { get; }
    public double PropertyValue { get; }
    public bool IsReadOnly { get; }

    public override string ToString() => $"Annotation {Property}={PropertyValue}, P1={AnnotationLine.P1}, P2={AnnotationLine.P2}";
}
