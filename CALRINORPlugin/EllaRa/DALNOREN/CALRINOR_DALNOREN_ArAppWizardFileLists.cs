/*
 * Keeps the two file tables of the AR wizard, available files and files selected for export, in
 * step with two backing lists as the user drags rows between them. FillTables stores the caller's
 * lists and tables and adds a row per file. It attaches a drag-and-drop manipulator to each row,
 * with both tables as drop targets and AddFileToTable as the drop handler. AddFileToTable updates
 * the lists and adds the new row. In the selected table it keeps at most one avatar, one
 * presentation and one video by sending a displaced file back to the available table.
 * SelectedFiles exposes the selected list so the window can read it when building the config.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace EllaRa.DALNOREN
{
    internal class CALRINOR_DALNOREN_ArAppWizardFileLists
    {
        /// <summary>
        /// Returns the live list, not a copy, so the window sees every drag made since FillTables.
        /// </summary>
        public List<CALRINOR_DALNOREN_ArFile> SelectedFiles => m_SelectedFiles;
        /// <summary>
        /// FillTables replaces this with the caller's own list, and AddFileToTable then mutates
        /// that list directly.
        /// </summary>
        private List<CALRINOR_DALNOREN_ArFile> m_SelectedFiles = new List<CALRINOR_DALNOREN_ArFile>();
        private List<CALRINOR_DALNOREN_ArFile> m_AvailableFiles = new List<CALRINOR_DALNOREN_ArFile>();
        /// <summary>
        /// Both tables stay null until FillTables runs, and AddFileToTable compares the drop target
        /// against them by reference.
        /// </summary>
        private IUITable m_SelectedFilesTable = null;
        private IUITable m_AvailableFilesTable = null;
        private IReferenceProvider m_ReferenceProvider = null;
        private VisualElement m_WindowContent = null;

        public CALRINOR_DALNOREN_ArAppWizardFileLists(IReferenceProvider referenceProvider, VisualElement windowContent)
        {
            m_ReferenceProvider = referenceProvider;
            m_WindowContent = windowContent;
        }

        /// <summary>
        /// Must run once the window content has three levels of parents, because the element three
        /// levels up from the content is passed as the drag area for every manipulator. Each row's
        /// manipulator names the row's own table as its source, so a row built from availableFiles
        /// starts out dragging from the available table.
        /// </summary>
        public void FillTables(IUITable availableFilesTable, IUITable selectedFilesTable, List<CALRINOR_DALNOREN_ArFile> availableFiles, List<CALRINOR_DALNOREN_ArFile> selectedFiles)
        {
            m_AvailableFiles = availableFiles;
            m_SelectedFiles = selectedFiles;
            m_SelectedFilesTable = selectedFilesTable;
            m_AvailableFilesTable = availableFilesTable;
            foreach (CALRINOR_DALNOREN_ArFile avatarToAdd in availableFiles)
            {
                VisualElement lineElement = availableFilesTable.Add(CreateTableLine(avatarToAdd), avatarToAdd, true);
                m_ReferenceProvider.ElementFactory.CreateTableDragAndDropManipulator<CALRINOR_DALNOREN_ArFile>(
                    m_ReferenceProvider,
                    lineElement,
                    m_WindowContent.parent.parent.parent,
                    new List<IUITable>() { m_AvailableFilesTable, m_SelectedFilesTable },
                    m_AvailableFilesTable,
                    AddFileToTable);
            }

            foreach (CALRINOR_DALNOREN_ArFile selectedFile in selectedFiles)
            {
                VisualElement lineElement = selectedFilesTable.Add(CreateTableLine(selectedFile), selectedFile, true);
                m_ReferenceProvider.ElementFactory.CreateTableDragAndDropManipulator<CALRINOR_DALNOREN_ArFile>(
                    m_ReferenceProvider,
                    lineElement,
                    m_WindowContent.parent.parent.parent,
                    new List<IUITable>() { m_AvailableFilesTable, m_SelectedFilesTable },
                    m_SelectedFilesTable,
                    AddFileToTable);
            }
        }

        /// <summary>
        /// Builds the three cells of a row in the same order as the window's column headers: file
        /// name, the type's enum name such as "Video", and product name.
        /// </summary>
        private VisualElement[] CreateTableLine(CALRINOR_DALNOREN_ArFile file)
        {
            Label fileName = new Label();
            fileName.text = file.Name;
            Label fileType = new Label();
            fileType.text = file.GetTypeName();
            Label productName = new Label();
            productName.text = file.ProductName;

            return new VisualElement[] { fileName, fileType, productName };
        }

        /// <summary>
        /// Drop handler passed to each manipulator. It updates the backing lists for the target
        /// table and returns the newly added row, or null when the dropped object is not exactly a
        /// CALRINOR_DALNOREN_ArFile.
        /// </summary>
        private VisualElement AddFileToTable(object file, IUITable table)
        {
            // Compares the exact runtime type, so an instance of a subclass is rejected as well.
            if (file.GetType() != typeof(CALRINOR_DALNOREN_ArFile))
                return null;

            CALRINOR_DALNOREN_ArFile arFile = (CALRINOR_DALNOREN_ArFile)file;
            VisualElement newLine;
            if (table == m_SelectedFilesTable)
            {
                // Avatar, presentation and video each hold a single slot in the selected table,
                // while panorama and None have no limit. For example, with VideoA1 already
                // selected, dropping VideoB1 here removes VideoA1's row and list entry and re-adds
                // VideoA1 to the available table with a fresh manipulator, leaving VideoB1 as the
                // only video.
                if (arFile.Type == CALRINOR_DALNOREN_ArFile.FileType.Video
                    || arFile.Type == CALRINOR_DALNOREN_ArFile.FileType.Avatar
                    || arFile.Type == CALRINOR_DALNOREN_ArFile.FileType.Presentation)
                {
                    foreach (VisualElement child in table.ScrollView.Children())
                    {
                        IUITableEntry childUIEntry = (IUITableEntry)child.userData;
                        CALRINOR_DALNOREN_ArFile childAr = childUIEntry.DataAs<CALRINOR_DALNOREN_ArFile>();
                        if (childAr.Type == arFile.Type)
                        {
                            // The row is removed from the scroll view directly, and the recursive
                            // call below adds a new row for the same file to the available table.
                            table.ScrollView.Remove(child);
                            m_SelectedFiles.Remove(childAr);
                            // Recursing with the available table appends the displaced file to the
                            // available list and returns its new row.
                            var last = AddFileToTable(childAr, m_AvailableFilesTable);
                            m_ReferenceProvider.ElementFactory.CreateTableDragAndDropManipulator<CALRINOR_DALNOREN_ArFile>(
                                m_ReferenceProvider,
                                last,
                                m_WindowContent.parent.parent.parent,
                                new List<IUITable>() { m_AvailableFilesTable, m_SelectedFilesTable },
                                m_AvailableFilesTable,
                                AddFileToTable);
                            // Leaves the loop right after removing a child, so the changed
                            // children sequence is not enumerated further, and at most one file is
                            // displaced per drop.
                            break;
                        }
                    }
                }
                // Both panorama drops and single-slot drops reach this point, after any
                // conflicting file has been moved out.
                m_SelectedFiles.Add(arFile);
            }
            else if (table == m_AvailableFilesTable)
            {
                // A file dragged back from the selected table leaves the selected list before it
                // joins the available list.
                if (SelectedFiles.Contains(arFile))
                    m_SelectedFiles.Remove(arFile);
                m_AvailableFiles.Add(arFile);
            }

            // The row is added even when the table matches neither stored table; in that case the
            // lists are left untouched.
            newLine = table.Add(CreateTableLine(arFile), arFile, true);

            return newLine;
        }

        /// <summary>
        /// Builds eleven sample files across three products, three avatars, four presentations and
        /// four videos, each with a fresh GUID string.
        /// </summary>
        private List<CALRINOR_DALNOREN_ArFile> GenerateDummyDataArFiles()
        {
            CALRINOR_DALNOREN_ArFile file0 = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Avatar,
                Name = "AvatarA1",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_AvatarA1",
                ProductName = "ProductA"
            };

            CALRINOR_DALNOREN_ArFile file1 = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Avatar,
                Name = "AvatarA2",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_Avatar2",
                ProductName = "ProductA"
            };

            CALRINOR_DALNOREN_ArFile file2 = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Avatar,
                Name = "AvatarB1",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_AvatarB1",
                ProductName = "ProductB"
            };
            
            CALRINOR_DALNOREN_ArFile file2a = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Presentation,
                Name = "PresentationA1",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_PresentationA1",
                ProductName = "ProductA"
            };

            CALRINOR_DALNOREN_ArFile file2b = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Presentation,
                Name = "PresentationA2",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_PresentationA2",
                ProductName = "ProductA"
            };
            
            CALRINOR_DALNOREN_ArFile file2c = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Presentation,
                Name = "PresentationB1",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_PresentationB1",
                ProductName = "ProductB"
            };
            
            CALRINOR_DALNOREN_ArFile file2d = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Presentation,
                Name = "PresentationB2",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_PresentationB2",
                ProductName = "ProductB"
            };

            CALRINOR_DALNOREN_ArFile file3 = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Video,
                Name = "VideoA1",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_A1",
                ProductName = "ProductA"
            };

            CALRINOR_DALNOREN_ArFile file4 = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Video,
                Name = "VideoA2",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_A2",
                ProductName = "ProductA"
            };

            CALRINOR_DALNOREN_ArFile file5 = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Video,
                Name = "VideoB1",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_B1",
                ProductName = "ProductB"
            };

            CALRINOR_DALNOREN_ArFile file6 = new CALRINOR_DALNOREN_ArFile()
            {
                Type = CALRINOR_DALNOREN_ArFile.FileType.Video,
                Name = "VideoC1",
                Guid = System.Guid.NewGuid().ToString(),
                Url = "Url_C1",
                ProductName = "ProductC"
            };

            List<CALRINOR_DALNOREN_ArFile> dummyDataArFiles = new List<CALRINOR_DALNOREN_ArFile>()
            {
                file0,
                file1,
                file2,
                file2a,
                file2b,
                file2c,
                file2d,
                file3,
                file4,
                file5,
                file6
            };

            return dummyDataArFiles;
        }
    }

    /// <summary>
    /// Describes one AR file as shown in the tables; the window matches files to config entries by
    /// Url alone.
    /// </summary>
    internal class CALRINOR_DALNOREN_ArFile
    {
        /// <summary>
        /// A new instance defaults to None, which AddFileToTable treats like panorama and
        /// UpdateConfig ignores.
        /// </summary>
        public enum FileType { None, Avatar, Presentation, Video, Panorama }
        public FileType Type;
        public string Name;
        public string Guid;
        public string Url;
        public string ProductName;

        /// <summary>
        /// Returns the enum member's name, for example "Presentation", which is the text shown in
        /// the File Type column.
        /// </summary>
        public string GetTypeName()
        {
            return Type.ToString();
        }
    }
}
