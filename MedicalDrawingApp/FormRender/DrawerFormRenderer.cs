/*
 * Reads annotation data back from the form's XML file: resizable text blocks from the DrawerText
 * element, and ink strokes plus WPF shapes from the Drawings element. Each Read method loads and
 * parses the file again, so they share no parsed state and can be called in any order.
 * ReadDrawings dispatches each Drawings child by tag name to a builder. The builder parses the
 * attributes, sets the brush and thickness, tags the DrawingTool attached property and positions
 * the element with InkCanvas coordinates. IsHighlighter and AdditionalImagePath, fixed at
 * construction, change how strokes, shapes and images are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
using DocScanFx_Form_Editor.UserControls;
using FormItems.Render;
using MedicalDrawingApp.Controls;
using MedicalDrawingApp.Extentions;
using MedicalDrawingApp.FormSerialization;
using MedicalDrawingApp.Helpers;
using ImageRotationFlip = MedicalDrawingApp.Controls.ImageRotationFlip;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace MedicalDrawingApp.FormRender
{
    public class DrawerFormRenderer : FormRenderer
    {
        /// <summary>
        /// When true, ReadDrawings marks every stroke as a highlighter stroke. The line, rectangle,
        /// ellipse and arrow builders then use AppParameters.HighlighterOpacity on their brushes
        /// instead of full opacity.
        /// </summary>
        public bool IsHighlighter { get; }
        /// <summary>
        /// Folder that image file names from Image nodes are combined with. It may be relative,
        /// since the resulting URI is built with UriKind.RelativeOrAbsolute.
        /// </summary>
        public string AdditionalImagePath { get; }


        public DrawerFormRenderer(Canvas targetCanvas, string formXmlFilePath, bool isHighlighter,
            string additionalImagePath)
            : base(targetCanvas, formXmlFilePath)
        {
            IsHighlighter = isHighlighter;
            AdditionalImagePath = additionalImagePath;
        }

        /// <summary>
        /// Runs after rendering: each item is finalized first and only then is the renderer
        /// disposed, so no item is finalized after Dispose.
        /// </summary>
        protected override void PostRendering(List<InsertionRectangle> allItems)
        {
            foreach (var item in allItems)
            {
                item.Finialize();
            }

            Dispose();
        }

        /// <summary>
        /// Rebuilds the text blocks saved under the first DrawerText element. Each child needs the
        /// Xpos, Ypos, Width, Value, FontFamily, Fontsize and TextColor attributes. There is no
        /// per-node catch here, so a missing attribute (null Value access) or an unparsable number
        /// stops the whole read with an exception.
        /// </summary>
        public List<ResizeTextBlock> ReadResizeTexts()
        {
            var list = new List<ResizeTextBlock>();

            var xDoc = new XmlDocument();
            // Turns off resolution of external resources, such as DTDs or entities referenced by
            // the file, while it loads.
            xDoc.XmlResolver = null;
            xDoc.Load(formXmlFilePath);
            // The XmlNodeList indexer returns null when no element matches, which the next check
            // relies on; only the first DrawerText element is read.
            var drawerTextNode = xDoc.GetElementsByTagName("DrawerText")[0];
            //there are no texts in this file
            if (drawerTextNode == null) return list;
            
            //read the texts
            foreach (XmlNode node in drawerTextNode.ChildNodes)
            {
                var textBlock = new ResizeTextBlock(targetCanvas);

                //position
                var xPos = double.Parse(node.Attributes["Xpos"].Value);
                // Numbers are parsed with the current culture's format, so the file must use that
                // culture's decimal separator.
                var yPos = double.Parse(node.Attributes["Ypos"].Value);
                var width = double.Parse(node.Attributes["Width"].Value);
                var textValue = node.Attributes["Value"].Value;
                var fontFamily = new FontFamily(node.Attributes["FontFamily"].Value);
                var fontSize = double.Parse(node.Attributes["Fontsize"].Value);
                // ColorConverter accepts names such as Red or hex forms such as #FF0000; any other
                // string throws before the cast.
                var textColor = (Color) ColorConverter.ConvertFromString(node.Attributes["TextColor"].Value);

                textBlock.SetValue(Canvas.LeftProperty, xPos);
                textBlock.SetValue(Canvas.TopProperty, yPos);
                textBlock.FontFamily = fontFamily;
                textBlock.FontSize = fontSize;
                textBlock.TextColor = textColor;
                textBlock.Width = width;
                textBlock.Seal(textValue);
                
                list.Add(textBlock);
            }

            return list;
        }

        /// <summary>
        /// Returns freehand strokes only: children of the first Drawings element tagged Drawing
        /// become strokes and all other tags are ignored. Highlighter mode is not applied here,
        /// unlike in ReadDrawings.
        /// </summary>
        public List<Stroke> ReadInkStrokes()
        {
            var strokes = new List<Stroke>();

            var xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.Load(formXmlFilePath);
            var drawingsXml = xDoc.GetElementsByTagName("Drawings")[0];

            //there is no drawings in this file
            if (drawingsXml == null) return strokes;

            foreach (XmlNode node in drawingsXml.ChildNodes)
            {
                // Each node is parsed in its own try block, so one malformed node (bad number,
                // unknown color, missing attribute) is dropped while the rest load.
                try
                {
                    // Color and PenSize are read before the tag check, so a child lacking them
                    // throws and lands in the catch before its tag is examined.
                    var colorString = node.Attributes[XmlAttributes.Color].Value;
                    var penSize = double.Parse(node.Attributes[XmlAttributes.PenSize].Value);
                    if (node.LocalName == XmlTags.Drawing)
                    {
                        var pointsString = node.Attributes[XmlAttributes.DrawingData].Value;
                        var points = ParsePointsData(pointsString);
                        // FitToCurve off keeps the stroke on the stored points instead of
                        // smoothing them into a curve; equal width and height with an ellipse tip
                        // give a round pen.
                        var drawingAttributes = new DrawingAttributes
                        {
                            Color = (Color) ColorConverter.ConvertFromString(colorString),
                            FitToCurve = false,
                            StylusTip = StylusTip.Ellipse,
                            Width = penSize,
                            Height = penSize
                        };
                        strokes.Add(new Stroke(points, drawingAttributes));
                    }
                }
                catch (Exception)
                {
                    //skip nodes that cannot be read
                }
            }

            return strokes;
        }

        /// <summary>
        /// Loads the first Drawings element into two lists: freehand strokes, and shapes (lines,
        /// rectangles, ellipses, arrows, stars, images). Children with any other tag are ignored,
        /// and a child whose builder throws is skipped.
        /// </summary>
        public void ReadDrawings(out List<Stroke> strokes, out List<Shape> shapes)
        {
            // Both out lists are assigned before loading, so the early return below leaves two
            // empty lists rather than null.
            strokes = new List<Stroke>();
            shapes = new List<Shape>();

            var xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.Load(formXmlFilePath);
            var drawingsXml = xDoc.GetElementsByTagName("Drawings")[0];

            //there is no drawings in this file
            if (drawingsXml == null) return;

            foreach (XmlNode node in drawingsXml.ChildNodes)
            {
                try
                {
                    if (node.LocalName == XmlTags.Drawing)
                    {
                        var colorString = node.Attributes[XmlAttributes.Color].Value;
                        var color = (Color) ColorConverter.ConvertFromString(colorString);
                        var penSize = double.Parse(node.Attributes[XmlAttributes.PenSize].Value);
                        var pointsString = node.Attributes[XmlAttributes.DrawingData].Value;
                        var points = ParsePointsData(pointsString);
                        // Unlike ReadInkStrokes, strokes here carry the renderer's highlighter
                        // flag.
                        var stroke = new Stroke(points, new DrawingAttributes
                        {
                            Color = color,
                            FitToCurve = false,
                            StylusTip = StylusTip.Ellipse,
                            Width = penSize,
                            Height = penSize,
                            IsHighlighter = IsHighlighter
                        });
                        strokes.Add(stroke);
                    }
                    else if (node.LocalName == XmlTags.Line)
                    {
                        var line = GetLineFromXml(node);
                        shapes.Add(line);
                    }
                    else if (node.LocalName == XmlTags.Rectangle)
                    {
                        var rectangle = GetRectangleOrEllipseFromXml<Rectangle>(node);
                        shapes.Add(rectangle);
                    }
                    else if (node.LocalName == XmlTags.Ellipse)
                    {
                        var rectangle = GetRectangleOrEllipseFromXml<Ellipse>(node);
                        shapes.Add(rectangle);
                    }
                    else if (node.LocalName == XmlTags.Arrow)
                    {
                        var arrow = GetArrowFromXml(node);
                        shapes.Add(arrow);
                    }
                    else if (node.LocalName == XmlTags.Star)
                    {
                        var star = GetStarFromXml(node);
                        shapes.Add(star);
                    }
                    else if (node.LocalName == XmlTags.Image)
                    {
                        var starImage = GetImageFromXml(node);
                        shapes.Add(starImage);
                    }
                }
                catch (Exception)
                {
                    //skip nodes that cannot be read
                }
            }
        }

        /// <summary>
        /// Rebuilds an inserted picture as a Rectangle filled with an ImageBrush, so it fits in the
        /// Shape list. The file name is resolved under AdditionalImagePath. Width, height, file
        /// name and rotation are stored as attached properties so they stay available on the shape
        /// after loading.
        /// </summary>
        private Rectangle GetImageFromXml(XmlNode node)
        {
            var X = node.GetAttributeValue<double>(XmlAttributes.Xpos);
            var Y = node.GetAttributeValue<double>(XmlAttributes.Ypos);
            var width = node.GetAttributeValue<double>(XmlAttributes.Width);
            var height = node.GetAttributeValue<double>(XmlAttributes.Height);
            var rotationFlip = node.GetAttributeValue<ImageRotationFlip>(XmlAttributes.ImageRotation);
            var fileName = node.Attributes[XmlAttributes.ImageFileName].Value;

            var imageDir = AdditionalImagePath;
            // Path.Combine returns fileName unchanged when it is an absolute path, ignoring
            // imageDir.
            var filePath = System.IO.Path.Combine(imageDir, fileName);

            // With RelativeOrAbsolute, a relative AdditionalImagePath yields a relative Uri
            // instead of throwing.
            var bitmapImg = new Uri(filePath, UriKind.RelativeOrAbsolute);
            var imageRec = new Rectangle
            {
                Width = width,
                Height = height,
                Fill = new ImageBrush
                {
                    ImageSource = new BitmapImage(bitmapImg)
                }
            };
            // Rotation goes through the RotateImageBackground extension: Right90 maps to a 90°
            // turn and Left90 to a 270° turn.
            switch (rotationFlip)
            {
                case ImageRotationFlip.None:
                    break;
                case ImageRotationFlip.Right90:
                    imageRec.RotateImageBackground(System.Drawing.RotateFlipType.Rotate90FlipNone);
                    break;
                case ImageRotationFlip.Left90:
                    imageRec.RotateImageBackground(System.Drawing.RotateFlipType.Rotate270FlipNone);
                    break;
                case ImageRotationFlip.VerticalFlip:
                    imageRec.RotateImageBackground(System.Drawing.RotateFlipType.Rotate90FlipNone);
                    imageRec.RotateImageBackground(System.Drawing.RotateFlipType.Rotate90FlipNone);
                    break;
                // An undefined enum value throws here; ReadDrawings catches it and drops the image
                // node.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            InkCanvas.SetLeft(imageRec, X);
            InkCanvas.SetTop(imageRec, Y);

            // Images and plain rectangles are both Rectangle instances, so this tag is what tells
            // them apart afterwards.
            AttachedProperties.SetDrawingTool(imageRec, DrawingTool.Image);

            //image meta data.
            AttachedProperties.SetNeutralImageWidth(imageRec, width);
            AttachedProperties.SetNeutralImageHeight(imageRec, height);
            AttachedProperties.SetImageFileName(imageRec, fileName);
            AttachedProperties.SetImageRotationFlip(imageRec, rotationFlip);
            return imageRec;
        }

        private Shape GetStarFromXml(XmlNode node)
        {
            // Position comes from the StarX/StarY attributes rather than Xpos/Ypos. Drawing is
            // left to StarDrawer, which receives the highlighter flag itself.
            double xPos = node.GetAttributeValue<double>(XmlAttributes.StarX),
                yPos = node.GetAttributeValue<double>(XmlAttributes.StarY),
                width = node.GetAttributeValue<double>(XmlAttributes.Width),
                height = node.GetAttributeValue<double>(XmlAttributes.Height);

            var color = node.GetAttributeValue<Color>(XmlAttributes.Color);
            var penSize = node.GetAttributeValue<double>(XmlAttributes.PenSize);
            var star = StarDrawer.DrawStar(xPos, yPos, width, height, penSize, color, IsHighlighter);
            star.SetValue(AttachedProperties.DrawingToolProperty, DrawingTool.Star);
            return star;
        }

        /// <summary>
        /// Builds a filled or outlined arrow polygon from stored vertices. DrawingData uses the
        /// same "x,y|x,y" format as freehand points, e.g. "0,0|20,5|0,10" gives three vertices.
        /// These are relative to the polyline, which is then placed at (ArrowX, ArrowY).
        /// </summary>
        private Polyline GetArrowFromXml(XmlNode node)
        {
            double x = node.GetAttributeValue<double>(XmlAttributes.ArrowX),
                y = node.GetAttributeValue<double>(XmlAttributes.ArrowY);

            var arrowPointStr = node.Attributes[XmlAttributes.DrawingData].Value;
            var isOutline = node.GetAttributeValue<bool>(XmlAttributes.IsOutline);
            var color = node.GetAttributeValue<Color>(XmlAttributes.Color);
            var penThickness = node.GetAttributeValue<double>(XmlAttributes.PenSize);

            // Select is lazy, so parse errors surface when PointCollection enumerates it below,
            // still inside this method and so within ReadDrawings' catch.
            var arrowPoints =
                arrowPointStr.Split('|').Select(pointStr =>
                {
                    var coordinates = pointStr.Split(',');
                    return new Point(double.Parse(coordinates[0]), double.Parse(coordinates[1]));
                });
            var arrow = new Polyline()
            {
                Points = new PointCollection(arrowPoints)
            };
            // Outline arrows draw only the edge at pen thickness; a Transparent fill, unlike no
            // fill, still lets the interior receive mouse hits. Solid arrows paint the interior
            // with thickness 0, so no edge is drawn.
            if (isOutline)
            {
                arrow.Fill = Brushes.Transparent;
                arrow.StrokeThickness = penThickness;
                arrow.Stroke = new SolidColorBrush(color)
                {
                    Opacity = IsHighlighter ? AppParameters.HighlighterOpacity : 1
                };

                arrow.SetValue(AttachedProperties.DrawingToolProperty,DrawingTool.ArrowOutline);
            }
            else
            {
                arrow.StrokeThickness = 0;
                arrow.Fill = new SolidColorBrush(color)
                {
                    Opacity = IsHighlighter ? AppParameters.HighlighterOpacity : 1
                };
                arrow.SetValue(AttachedProperties.DrawingToolProperty,DrawingTool.Arrow);
            }

            arrow.SetValue(InkCanvas.LeftProperty, x);
            arrow.SetValue(InkCanvas.TopProperty, y);
            return arrow;
        }

        /// <summary>
        /// Shared builder for Rectangle and Ellipse, which read the same attributes. The new()
        /// constraint lets it create either, and the type checks below pick the matching
        /// DrawingTool. Any other T throws InvalidProgramException after the shape is created.
        /// </summary>
        private T
            GetRectangleOrEllipseFromXml<T>(XmlNode node) where T : Shape, new()
        {
            var colorString = node.Attributes[XmlAttributes.Color].Value;
            var color = (Color) ColorConverter.ConvertFromString(colorString);
            var penSize = double.Parse(node.Attributes[XmlAttributes.PenSize].Value);
            double x = node.GetAttributeValue<double>(XmlAttributes.RectangleX),
                y = node.GetAttributeValue<double>(XmlAttributes.RectangleY),
                width = node.GetAttributeValue<double>(XmlAttributes.Width),
                height = node.GetAttributeValue<double>(XmlAttributes.Height);
            var isDashed = node.GetAttributeValue<bool>(XmlAttributes.IsDashed);

            var rectangle = new T()
            {
                Stroke = new SolidColorBrush(color)
                {
                    Opacity = IsHighlighter ? AppParameters.HighlighterOpacity : 1
                },
                StrokeThickness = penSize,
                Width = width,
                Height = height
            };
            // Dashing comes from the DashStrokes extension, and dashed variants get their own
            // DrawingTool values to stay distinct from solid ones.
            if (isDashed)
            {
                rectangle.DashStrokes();
                if (rectangle is Rectangle)
                {
                    rectangle.SetValue(AttachedProperties.DrawingToolProperty, DrawingTool.DashedRectangle);
                }
                else if (rectangle is Ellipse)
                {
                    rectangle.SetValue(AttachedProperties.DrawingToolProperty, DrawingTool.DashedEllipse);
                }
                else throw new InvalidProgramException();
            }
            else
            {
                if (rectangle is Rectangle)
                {
                    rectangle.SetValue(AttachedProperties.DrawingToolProperty, DrawingTool.Rectangle);
                }
                else if (rectangle is Ellipse)
                {
                    rectangle.SetValue(AttachedProperties.DrawingToolProperty, DrawingTool.Ellipse);
                }
                else throw new InvalidProgramException();
            }

            // Width and Height size the shape; its top-left corner is placed at (RectangleX,
            // RectangleY).
            InkCanvas.SetLeft(rectangle, x);
            InkCanvas.SetTop(rectangle, y);
            return rectangle;
        }

        /// <summary>
        /// X1/Y1 stay at 0 and X2/Y2 take the stored end values, then the element is offset by (x1,
        /// y1). So the end values act as offsets from the start: x1=10, y1=20, x2=30, y2=0 runs
        /// from (10,20) to (40,20) on the canvas.
        /// </summary>
        private Line GetLineFromXml(XmlNode node)
        {
            //get data
            var colorString = node.Attributes[XmlAttributes.Color].Value;
            var color = (Color) ColorConverter.ConvertFromString(colorString);
            var penSize = double.Parse(node.Attributes[XmlAttributes.PenSize].Value);
            double x1 = node.GetAttributeValue<double>(XmlAttributes.LineX1),
                y1 = node.GetAttributeValue<double>(XmlAttributes.LineY1),
                x2 = node.GetAttributeValue<double>(XmlAttributes.LineX2),
                y2 = node.GetAttributeValue<double>(XmlAttributes.LineY2);
            var isDashed = node.GetAttributeValue<bool>(XmlAttributes.IsDashed);

            //create line
            var line = new Line
            {
                Stroke = new SolidColorBrush(color)
                {
                    Opacity = IsHighlighter ? AppParameters.HighlighterOpacity : 1
                },
                StrokeThickness = penSize,
                X2 = x2,
                Y2 = y2
            };
            if (isDashed)
            {
                line.DashStrokes();
                line.SetValue(AttachedProperties.DrawingToolProperty, DrawingTool.DashedLine);
            }
            else
            {
                line.SetValue(AttachedProperties.DrawingToolProperty, DrawingTool.Line);
            }

            InkCanvas.SetLeft(line, x1);
            InkCanvas.SetTop(line, y1);
            return line;
        }

        /// <summary>
        /// Parses "x,y" pairs separated by '|' into stylus points, e.g. "10,20|30,40" gives (10,20)
        /// and (30,40). An empty string throws FormatException and a pair without a comma throws
        /// IndexOutOfRangeException; both callers catch these and skip the node. Values after y in
        /// a pair are ignored.
        /// </summary>
        private StylusPointCollection ParsePointsData(string data)
        {
            var stylusPointCollection = new StylusPointCollection();
            var pointsData = data.Split('|');
            foreach (var pointData in pointsData)
            {
                var dataPoints = pointData.Split(',');
                var x = double.Parse(dataPoints[0]);
                var y = double.Parse(dataPoints[1]);
                // No pressure is stored, so each point gets StylusPoint's default pressure.
                stylusPointCollection.Add(new StylusPoint(x, y));
            }

            return stylusPointCollection;
        }
    }
}
