/*
 * Exports one location by copying its folder into the export directory. It then fills a VRML
 * portal template with project and location values and writes the result to the export root.
 * Progress reads 0.1 after the copy, 0.2 after the VRML write and 0.3 at the end, with a yield
 * after each. Multiuser values are inserted only when the project setting "MultiuserEnable" reads
 * true.
 */
using Daltavio.Processes;
using System.Collections;
using System.IO;
using UnityEngine;
using WorldBuilder.Plugins;
using WorldBuilder.Core.Vrml;
using WorldBuilder.Core;

namespace WorldBuilder.Core.Processes
{
    public class ExportLocationProcess : Process
    {
        /// <summary>
        /// Portal description template whose percent-wrapped tokens are the search strings handed
        /// to InsertData. Every line ends in CRLF, so the written file has Windows line endings.
        /// </summary>
        private const string BLANK_VRML_CONTENT =
            "<VRML version=\"1.0\">\r\n" +
            "  <Player>\r\n" +
            "    <PlayerID>0</PlayerID>\r\n" +
            "    <Version min=\"1.0\" max=\"999.0\" />\r\n" +
            "    <SupportedPlatforms>\r\n" +
            "      <OS>Windows</OS>\r\n" +
            "    </SupportedPlatforms>\r\n" +
            "  </Player>\r\n" +
            "  <CreatorInfo>\r\n" +
            "    <UUID>%CREATOR_UUID%</UUID>\r\n" +
            "    <LegalNotice type=\"Text\">%CREATOR_LEAGAL_NOTICE%</LegalNotice>\r\n" +
            "    <Copyright>%CREATOR_COPYRIGHT%</Copyright>\r\n" +
            "  </CreatorInfo>\r\n" +
            "  <Portal>\r\n" +
            "    <Domain>%DOMAIN%</Domain>\r\n" +
            "    <SceneContainerPath>%DOMAIN%/world-builder-loader</SceneContainerPath>\r\n" +
            "    <LoadObject>Assets/Scenes/WorldLoader.unity</LoadObject>\r\n" +
            "    <Flags>\r\n" +
            "      <LoadMode isMain=\"True\">Replace</LoadMode>\r\n" +
            "      <TransitionMode>None</TransitionMode>\r\n" +
            "      <UseDefaultRig>Enabled</UseDefaultRig>\r\n" +
            "      <MultiuserMode>Disabled</MultiuserMode>\r\n" +
            "      <Display>\r\n" +
            "        <Mode>All</Mode>\r\n" +
            "        <RecommendedMode>VR</RecommendedMode>\r\n" +
            "      </Display>\r\n" +
            "    </Flags>\r\n" +
            "    <Params>\r\n" +
            "        <Param name=\"location_path\">%DOMAIN%/%LOCATION_FILE_NAME%</Param>\r\n" +
            "        <Param name=\"multiuser_address\">%MULTIUSER_ADDRESS%</Param>\r\n" +
            "        <Param name=\"multiuser_port\">%MULTIUSER_PORT%</Param>\r\n" +
            "    </Params>\r\n" +
            "  </Portal>\r\n" +
            "  <UserIdentification>\r\n" +
            "    <MinAvatarLevel>Invisible</MinAvatarLevel>\r\n" +
            "    <AccessRequirements>\r\n" +
            "      <Age min=\"0\" max=\"999\" />\r\n" +
            "    </AccessRequirements>\r\n" +
            "  </UserIdentification>\r\n" +
            "  <MetaInfos>\r\n" +
            "    <Name visibile=\"True\" color=\"#FFFFFF\">%NAME%</Name>\r\n" +
            "    <Description>%DESCRIPTION%</Description>\r\n" +
            "  </MetaInfos>\r\n" +
            "</VRML>";

        private IReferenceProvider m_ReferenceProvider;
        private Publishing.Export m_Export;
        private Location m_Location;

        public ExportLocationProcess (IReferenceProvider referenceProvider, Publishing.Export export, Location location) : base()
        {
            m_ReferenceProvider = referenceProvider;
            m_Export = export;
            m_Location = location;
        }

        protected override IEnumerator ProcessFunc ()
        {
            // The destination is ExportPath joined with the location's folder name, so "Forest"
            // gives "<ExportPath>/Forest". ExportProcess computes the same path for its archive
            // and packaging steps.
            string locationExportPath = Path.Combine(m_Export.ExportPath, m_Location.LocationFolderName);

            // Copy location
            Scripts.DirectoryUtilities.CopyFiles(m_Location.LocationPath, locationExportPath);
            ChangeProgress(0.1f);
            yield return null;

            string vrmlContent = BLANK_VRML_CONTENT;

            // The display name joins project and location, e.g. "MyWorld" and "Forest" give
            // "MyWorld - Forest".
            vrmlContent = VrmlGenerator.InsertData(vrmlContent, "%NAME%", m_Export.ProjectName + " - " + m_Location.Name);
            // Names the zip that ExportProcess's packaging step builds from the copied folder, so
            // folder "Forest" becomes "Forest.zip".
            vrmlContent = VrmlGenerator.InsertData(vrmlContent, "%LOCATION_FILE_NAME%", m_Location.LocationFolderName + ".zip");

            if (m_ReferenceProvider.Project.ProjectSettings.ReadBool("MultiuserEnable", false)) {
                // The whole disabled tag is passed as the token here, which switches the
                // template's fixed Disabled mode to Enabled.
                vrmlContent = VrmlGenerator.InsertData (vrmlContent, "<MultiuserMode>Disabled</MultiuserMode>", "<MultiuserMode>Enabled</MultiuserMode>");

                // Falls back to an empty address when the setting is absent.
                string multiuserAddress = m_ReferenceProvider.Project.ProjectSettings.ReadString("MultiuserAddress", "");
                vrmlContent = VrmlGenerator.InsertData (vrmlContent, "%MULTIUSER_ADDRESS%", multiuserAddress);

                // Defaults to 0 when unset; the port is written as decimal text, e.g. 7777 becomes
                // "7777".
                int multiuserPort = m_ReferenceProvider.Project.ProjectSettings.ReadInt("MultiuserPort", 0);
                vrmlContent = VrmlGenerator.InsertData (vrmlContent, "%MULTIUSER_PORT%", multiuserPort.ToString());
            }

            // This file is named after the location Name rather than its folder name and sits
            // directly in ExportPath, e.g. "<ExportPath>/Forest.vrml".
            string vrmlFile = Path.Combine(m_Export.ExportPath, m_Location.Name + ".vrml");
            File.WriteAllText(vrmlFile, vrmlContent);
            ChangeProgress(0.2f);
            yield return null;

            ChangeProgress(0.3f);
            yield return null;
        }
    }
}
