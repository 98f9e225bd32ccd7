/*
 * Writes the drawing canvas content into the form XML file by hooking the start and end of the
 * base form serializer's document. At the start, the SizePresets markup already in the file at the
 * output path is read and kept. At the end, text blocks go under DrawerText, ink strokes and
 * shapes go under Drawings, and the kept presets are written back raw. Callers hand over the text,
 * stroke and shape lists through the Add methods before OnEndingDocument runs. A shape's kind
 * comes from its DrawingTool attached property, or is deduced from its WPF type and fill when that
 * property is None.
 */
using FormItems.Models;
using FormItems.Serialization;
using MedicalDrawingApp.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Xml;
using MedicalDrawingApp.Extentions;
using System.Windows.Media;
using TordaVex.Helpers;
using MedicalDrawingApp.Controls;

namespace MedicalDrawingApp.FormSerialization
{
    /// <summary>
    /// Attribute names shared by the writers below. Several shapes reuse the same strings, so X and
    /// Y mean the canvas position for rectangles, ellipses, arrows and stars alike.
    /// </summary>
    public static class XmlAttributes
    {
        public static readonly string Color = nameof(Color);
        public static readonly string PenSize = nameof(PenSize);
        public static readonly string DrawingData = "Data";
        public static readonly string IsDashed = "IsDashed";

        /* Line */
        public static readonly string LineX1 = "X1";
        public static readonly string LineX2 = "X2";
        public static readonly string LineY1 = "Y1";
        public static readonly string LineY2 = "Y2";

        /* Rectangle */
        public static readonly string RectangleX = "X";
        public static readonly string RectangleY = "Y";

        /* Ellipse */
        public static readonly string EllipseX = "X";
        public static readonly string EllipseY = "Y";
        public static readonly string ArrowX = "X";
        public static readonly string ArrowY = "Y";

        /* Star */
        public static readonly string StarX = "X";
        public static readonly string StarY = "Y";

        /* Arrow */
        public static readonly string IsOutline = "IsOutline";

        /* Text */
        public static readonly string Value = "Value";
        public static readonly string FontFamily = "FontFamily";
        public static readonly string FontSize = "Fontsize";
        public static readonly string TextColor = "TextColor";
        public static readonly string Xpos = "Xpos";
        public static readonly string Ypos = "Ypos";

        /* Image */
        public static readonly string Width = nameof(Width);
        public static readonly string Height = nameof(Height);
        public static readonly string ImageFileName = "FileName";
        public static readonly string ImageRotation = "Rotation";
    }
    /// <summary>
    /// Element names for the XML output. Text, SizePresets and DrawerText are built with nameof, so
    /// renaming those fields changes the file format.
    /// </summary>
    public static class XmlTags
    {
        public static readonly string Text = nameof(Text);
        public static readonly string SizePresets = nameof(SizePresets);
        public static readonly string DrawerText = nameof(DrawerText);

        public static readonly string Drawings = "Drawings";
        public static readonly string Drawing = "Drawing";
        public static readonly string Line = "Line";
        public static readonly string Rectangle = "Rectangle";
        public static readonly string Ellipse = "Ellipse";
        public static readonly string Arrow = "Arrow";
        public static readonly string Star = "Star";
        public static readonly string Image = "Image";

    }


    public class DrawerFormSerializer : FormXmlSerializer
    {
        /// <summary>
        /// Inner XML of the first SizePresets element, captured in OnStartingDocument and emitted
        /// verbatim at the end of OnEndingDocument.
        /// </summary>
        private string presetsString;
        private List<ResizeTextBlock> resizeTexts;
        private List<Stroke> strokes;
        private List<Shape> shapes;

        public DrawerFormSerializer(string outputFilePath, XmlSerializtionSettings settings, FormInfo formInfo)
            : base(outputFilePath, settings, formInfo) { }

        /// <summary>
        /// Each Add method stores the caller's list reference rather than a copy, so items added to
        /// that list later are still written. Calling a method again replaces the list it stored
        /// before.
        /// </summary>
        public void AddDrawingShapes(List<Shape> shapes)
        {
            this.shapes = shapes;
        }

        public void AddInkStrokes(List<Stroke> strokes)
        {
            this.strokes = strokes;
        }

        public void AddResizeTextItems(List<ResizeTextBlock> texts)
        {
            this.resizeTexts = texts;
        }

        /// <summary>
        /// The file at the output path must already exist and contain a SizePresets element.
        /// Indexing an empty node list at 0 yields null, and reading InnerXml then throws. Only the
        /// first such element is used.
        /// </summary>
        protected override void OnStartingDocument()
        {
            var doc = new XmlDocument();
            doc.Load(outputFilePath);

            var node = doc.GetElementsByTagName(XmlTags.SizePresets)[0];
            presetsString = node.InnerXml;
        }

        protected override void OnEndingDocument()
        {
            // The DrawerText wrapper is written only when there is at least one text block, so a
            // null or empty list adds no element.
            if (resizeTexts != null && resizeTexts.Count > 0)
            {
                writer.WriteStartElement(XmlTags.DrawerText);

                foreach (var text in resizeTexts)
                {
                    WriteResizeText(text);
                }

                writer.WriteEndElement();
            }

            // A single Drawings element holds all strokes first and then all shapes. The element
            // is left out when both lists are empty.
            if (strokes.Count > 0 || shapes.Count > 0)
            {
                writer.WriteStartElement(XmlTags.Drawings);

                foreach (var s in strokes)
                {
                    WriteDrawing(s);
                }

                if (shapes != null && shapes.Count > 0)
                {
                    foreach (var shape in shapes)
                    {
                        // The DrawingTool value attached when the shape was drawn takes
                        // precedence. Deduction is only the fallback for shapes where that value
                        // is None, and shapes that cannot be deduced are skipped without error.
                        var tool = (DrawingTool)shape.GetValue(AttachedProperties.DrawingToolProperty);
                        if (tool == DrawingTool.None)
                        {
                            tool = DeduceShapeType(shape);

                            if (tool == DrawingTool.None)
                            {
                                continue;
                            }
                        }

                        // Dashed and solid lines, rectangles and ellipses share one writer each,
                        // and that writer records IsDashed itself. Star and Image are both cast to
                        // Rectangle, because a star is a Rectangle filled with a star path. Any
                        // other tool value throws.
                        switch (tool)
                        {
                            case DrawingTool.Line:
                            case DrawingTool.DashedLine:
                                WriteLine((Line)shape);
                                break;

                            case DrawingTool.Rectangle:
                            case DrawingTool.DashedRectangle:
                                WriteRectangle((System.Windows.Shapes.Rectangle)shape);
                                break;

                            case DrawingTool.Ellipse:
                            case DrawingTool.DashedEllipse:
                                WriteEllipse((Ellipse)shape);
                                break;

                            case DrawingTool.Arrow:
                                WriteArrow((Polyline)shape, false);
                                break;

                            case DrawingTool.ArrowOutline:
                                WriteArrow((Polyline)shape, true);
                                break;

                            case DrawingTool.Star:
                                WriteStar((System.Windows.Shapes.Rectangle)shape);
                                break;

                            case DrawingTool.Image:
                                WriteImage((System.Windows.Shapes.Rectangle)shape);
                                break;

                            default:
                                throw new InvalidProgramException("A shape is drawn without a specified tool");
                        }
                    }
                }

                writer.WriteEndElement();
            }

            // This element is written every time. WriteRaw copies the preset markup read at start
            // back as markup instead of escaping it as text.
            writer.WriteStartElement("SizePresets");
            writer.WriteRaw(presetsString);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Position is written with default number formatting, not the 0.## rounding used for the
        /// other shapes. Size comes from the NeutralImageWidth and NeutralImageHeight attached
        /// values, not from the element's rendered size.
        /// </summary>
        private void WriteImage(System.Windows.Shapes.Rectangle image)
        {
            var x = InkCanvas.GetLeft(image);
            var y = InkCanvas.GetTop(image);
            var width = AttachedProperties.GetNeutralImageWidth(image);
            var height = AttachedProperties.GetNeutralImageHeight(image);
            var fileName = AttachedProperties.GetImageFileName(image);
            var rotation = AttachedProperties.GetImageRotationFlip(image);

            writer.WriteStartElement(XmlTags.Image);
            writer.WriteAttributeString(XmlAttributes.Xpos, x.ToString());
            writer.WriteAttributeString(XmlAttributes.Ypos, y.ToString());
            writer.WriteAttributeString(XmlAttributes.Width, width.ToString());
            writer.WriteAttributeString(XmlAttributes.Height, height.ToString());
            writer.WriteAttributeString(XmlAttributes.ImageFileName, fileName);
            writer.WriteAttributeString(XmlAttributes.ImageRotation, rotation.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// IsStar is checked before the type tests because a star is a Rectangle and would
        /// otherwise be deduced as a plain Rectangle. A shape that matches none of the branches
        /// returns None.
        /// </summary>
        private DrawingTool DeduceShapeType(Shape shape)
        {
            var tool = DrawingTool.None;

            if (StarDrawer.IsStar(shape))
            {
                tool = DrawingTool.Star;
            }
            else if (shape is Line line)
            {
                if (line.IsDashed())
                {
                    tool = DrawingTool.DashedLine;
                }
                else
                {
                    tool = DrawingTool.Line;
                }
            }
            else if (shape is System.Windows.Shapes.Rectangle rect)
            {
                if (rect.IsDashed())
                {
                    tool = DrawingTool.DashedRectangle;
                }
                else
                {
                    tool = DrawingTool.Rectangle;
                }
            }
            else if (shape is Ellipse ellipse)
            {
                if (ellipse.IsDashed())
                {
                    tool = DrawingTool.DashedEllipse;
                }
                else
                {
                    tool = DrawingTool.Ellipse;
                }
            }
            else if (shape is Polyline polyline)
            {
                // A missing fill or a solid transparent fill marks an outline arrow. A non-null
                // fill that is not a SolidColorBrush makes this cast throw.
                if (polyline.Fill == null || ((SolidColorBrush)polyline.Fill).Color == Colors.Transparent) //Arrow with outline
                {
                    tool = DrawingTool.ArrowOutline;
                }
                else
                {
                    tool = DrawingTool.Arrow;
                }
            }

            return tool;
        }

        /// <summary>
        /// Points stay in the polyline's own coordinate space, rounded to at most two decimals and
        /// joined with '|'; for example, (1.234,5) and (10,2.5) give "1.23,5|10,2.5". X and Y carry
        /// the canvas offset.
        /// </summary>
        private void WriteArrow(Polyline arrow, bool outline)
        {
            var x = InkCanvas.GetLeft(arrow);
            var y = InkCanvas.GetTop(arrow);

            var points = arrow.Points.Select(p => $"{p.X:0.##},{p.Y:0.##}").ToArray();

            writer.WriteStartElement(XmlTags.Arrow);
            writer.WriteAttributeString(XmlAttributes.ArrowX, x.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.ArrowY, y.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.DrawingData, string.Join("|", points));
            writer.WriteAttributeString(XmlAttributes.IsOutline, outline.ToString());

            // The Color attribute comes from the stroke brush for outline arrows and from the fill
            // brush for filled arrows.
            if (outline)
            {
                writer.WriteAttributeString(XmlAttributes.Color, arrow.GetStrokeColor().ToHexCode());
            }
            else
            {
                writer.WriteAttributeString(XmlAttributes.Color, arrow.GetFillColor().ToHexCode());
            }

            writer.WriteAttributeString(XmlAttributes.PenSize, arrow.StrokeThickness.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Size is the rendered ActualWidth and ActualHeight, which are 0 for a star not yet laid
        /// out. Pen size and colour are read back from the inner path through StarDrawer, which
        /// undoes its thickness scaling.
        /// </summary>
        private void WriteStar(Shape star)
        {
            var x = InkCanvas.GetLeft(star);
            var y = InkCanvas.GetTop(star);
            var strokeThickness = StarDrawer.GetStarStrokeThickness(star);
            var color = StarDrawer.GetStarColor(star);

            writer.WriteStartElement(XmlTags.Star);
            writer.WriteAttributeString(XmlAttributes.StarX, x.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.StarY, y.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.Width, star.ActualWidth.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.Height, star.ActualHeight.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.PenSize, strokeThickness.ToString());
            writer.WriteAttributeString(XmlAttributes.Color, color.ToHexCode());
            writer.WriteEndElement();
        }


        /// <summary>
        /// The start point comes from the line's InkCanvas Left and Top, while the end point is
        /// taken from X2 and Y2 as stored. The line's own X1 and Y1 are not read.
        /// </summary>
        private void WriteLine(Line line)
        {
            double x1 = InkCanvas.GetLeft(line);
            double y1 = InkCanvas.GetTop(line);
            double x2 = line.X2;
            double y2 = line.Y2;

            writer.WriteStartElement(XmlTags.Line);

            writer.WriteAttributeString(XmlAttributes.Color, line.GetStrokeColor().ToHexCode());
            writer.WriteAttributeString(XmlAttributes.PenSize, line.StrokeThickness.ToString());

            writer.WriteAttributeString(XmlAttributes.LineX1, x1.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.LineY1, y1.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.LineX2, x2.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.LineY2, y2.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.IsDashed, line.IsDashed().ToString());

            writer.WriteEndElement();
        }

        private void WriteRectangle(System.Windows.Shapes.Rectangle rect)
        {
            WriteRectangleOrEllipse(rect, XmlTags.Rectangle);
        }

        private void WriteEllipse(Ellipse ellipse)
        {
            WriteRectangleOrEllipse(ellipse, XmlTags.Ellipse);
        }

        /// <summary>
        /// Position is the InkCanvas Left and Top, and size is the rendered ActualWidth and
        /// ActualHeight, so a shape not yet laid out is saved with zero size.
        /// </summary>
        private void WriteRectangleOrEllipse(Shape shape, string shapeTag)
        {
            double x = InkCanvas.GetLeft(shape);
            double y = InkCanvas.GetTop(shape);
            double width = shape.ActualWidth;
            double height = shape.ActualHeight;

            writer.WriteStartElement(shapeTag);

            writer.WriteAttributeString(XmlAttributes.Color, shape.GetStrokeColor().ToHexCode());
            writer.WriteAttributeString(XmlAttributes.PenSize, shape.StrokeThickness.ToString());

            writer.WriteAttributeString(XmlAttributes.RectangleX, x.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.RectangleY, y.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.Width, width.ToString("0.##"));
            writer.WriteAttributeString(XmlAttributes.Height, height.ToString("0.##"));

            writer.WriteAttributeString(XmlAttributes.IsDashed, shape.IsDashed().ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Pen size is taken from DrawingAttributes.Width only; the stroke's height attribute is
        /// not saved.
        /// </summary>
        private void WriteDrawing(Stroke s)
        {
            var strokeData = GetData(s);
            writer.WriteStartElement(XmlTags.Drawing);

            writer.WriteAttributeString(XmlAttributes.Color, s.DrawingAttributes.Color.ToHexCode());
            writer.WriteAttributeString(XmlAttributes.PenSize, s.DrawingAttributes.Width.ToString());
            writer.WriteAttributeString(XmlAttributes.DrawingData, strokeData);

            writer.WriteEndElement();
        }

        private string GetData(Stroke s)
        {
            var sb = new StringBuilder();
            foreach (var point in s.StylusPoints)
            {
                // The separator goes before every point but the first, so a point equal to the
                // last one is still kept apart.
                if (sb.Length > 0) sb.Append("|");
                // Each coordinate is rounded to two decimals with Math.Round's default
                // round-to-even rule, so (3.14159, 2.5) becomes "3.14,2.5".
                sb.Append($"{Math.Round(point.X, 2)},{Math.Round(point.Y, 2)}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Canvas.Left and Canvas.Top are read directly, are NaN when never set, and are written at
        /// full precision. Width uses the N0 format, a whole number with group separators, so
        /// 1234.6 becomes "1,235" under an English culture.
        /// </summary>
        private void WriteResizeText(ResizeTextBlock resizeText)
        {
            double xpos = (double)resizeText.GetValue(Canvas.LeftProperty);
            double ypos = (double)resizeText.GetValue(Canvas.TopProperty);

            writer.WriteStartElement(XmlTags.Text);

            writer.WriteAttributeString(XmlAttributes.Value, resizeText.Text);
            writer.WriteAttributeString(XmlAttributes.FontFamily, resizeText.FontFamily.ToString());
            writer.WriteAttributeString(XmlAttributes.FontSize, resizeText.FontSize.ToString());
            writer.WriteAttributeString(XmlAttributes.TextColor, resizeText.TextColor.ToHexCode());
            writer.WriteAttributeString(XmlAttributes.Xpos, xpos.ToString());
            writer.WriteAttributeString(XmlAttributes.Ypos, ypos.ToString());
            writer.WriteAttributeString(XmlAttributes.Width, resizeText.ActualWidth.ToString("N0"));

            writer.WriteEndElement();

        }

    }
}
