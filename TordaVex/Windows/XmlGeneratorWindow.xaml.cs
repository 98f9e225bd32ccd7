/*
 * A dialog that reads three XML formatting options from checkboxes, runs an EditorFormSerializer
 * over the supplied insertion rectangles, and writes its info and error messages into a log list.
 * The start handler disables the options and attaches all three event handlers before calling
 * Serialize, then disposes the serializer when Serialize returns. The finish handler swaps the
 * start button for buttons that open the output file or its folder.
 */
using FormItems.Models;
using FormItems.Serialization;

using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TordaVex.Windows
{
    /// <summary>
    /// Interaction logic for XmlGeneratorWindow.xaml
    /// </summary>
    public partial class XmlGeneratorWindow : Window
    {
        /// <summary>
        /// Form items to serialize, passed unchanged to Serialize.
        /// </summary>
        private readonly IEnumerable<DocScanFx_Form_Editor.UserControls.InsertionRectangle> formItems;
        /// <summary>
        /// Path the serializer writes to; the two open buttons reuse it afterwards.
        /// </summary>
        private string outputFilePath;
        private readonly FormInfo formInfo;

        public XmlGeneratorWindow(IEnumerable<DocScanFx_Form_Editor.UserControls.InsertionRectangle> formItems, string outputPath, FormInfo formInfo)
        {
            InitializeComponent();
            this.formItems = formItems;
            outputFilePath = outputPath;
            this.formInfo = formInfo;
        }

        #region Custom TitleBar Logic
        private void TitleBarBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {

            // Options are locked once read so the shown checkboxes match the settings used for
            // this run.
            indentCB.IsEnabled = false;
            newLineCB.IsEnabled = false;
            includeDeclarationCB.IsEnabled = false;
            logListView.Visibility = Visibility.Visible;
            // IsChecked is a nullable bool; Value expects each box to hold true or false.
            XmlSerializtionSettings settings = new XmlSerializtionSettings()
            {
                Indent = indentCB.IsChecked.Value,
                IncludeXmlDeclaration = includeDeclarationCB.IsChecked.Value,
                NewLineOnAttributes = newLineCB.IsChecked.Value
            };
            // Handlers are attached before Serialize so messages raised during the call reach the
            // log; the using block disposes the serializer once Serialize returns.
            using (Services.EditorFormSerializer serializer = new Services.EditorFormSerializer(outputFilePath, settings, formInfo)){
                serializer.Info += Serializer_Info;
                serializer.Error += Serializer_Error;
                serializer.Finished += Serializer_Finished;
                serializer.Serialize(formItems);
            }
        }


        /// <summary>
        /// Hiding the start button keeps the run from being started again from this window.
        /// </summary>
        private void Serializer_Finished(object sender, EventArgs e)
        {
            SystemSounds.Beep.Play();
            startButton.Visibility = Visibility.Hidden;
            openOutputFolderButton.Visibility = Visibility.Visible;
            openOutputFileButton.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Errors are logged in red; wrapping keeps long messages inside the list width.
        /// </summary>
        private void Serializer_Error(object sender, XmlSerializationEventArgs e)
        {
            ListViewItem item = new ListViewItem()
            {
                Content = new TextBlock()
                {
                    Text = e.Message,
                    TextWrapping = TextWrapping.Wrap
                },
                Foreground = new SolidColorBrush(Colors.Red)
            };
            logListView.Items.Add(item);
        }

        /// <summary>
        /// Info messages use the same layout as errors, but in black.
        /// </summary>
        private void Serializer_Info(object sender, XmlSerializationEventArgs e)
        {
            ListViewItem item = new ListViewItem()
            {
                Content = new TextBlock()
                {
                    Text = e.Message,
                    TextWrapping = TextWrapping.Wrap
                },
                Foreground = new SolidColorBrush(Colors.Black)
            };
            logListView.Items.Add(item);
        }

        private void OpenOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            string folderPath = Path.GetDirectoryName(outputFilePath);
            // GetDirectoryName returns an empty string for a bare name such as "out.xml", so the
            // current directory "." is opened instead.
            if (folderPath == string.Empty)
                folderPath = ".";
            System.Diagnostics.Process.Start(folderPath);
        }

        private void OpenOutputFile_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(outputFilePath);
        }
    }
}
