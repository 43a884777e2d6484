using UnityEngine;
using System;
using System.IO;
using System.Text;

namespace UcModelLoader.LasLoader
{
    public class LasParserV2 : MonoBehaviour
    {
        // The LAS file: absolute, or relative to the app's data folder
        public string lasFilePath = "Resources/LASFiles/st-helens.las";

        void Start()
        {
            // Access the vectors from LAS file
            object[] objReturn = parseLAS(Path.Combine(Application.dataPath, lasFilePath));

            Vector3[] loc = (Vector3[])objReturn[0];
            // Get the color attribute from the las file
            Color[] col = (Color[])objReturn[1];

            
            // Create new material
            Material mat = new Material(Shader.Find("Standard"));

            // Set it to transparent
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            mat.SetInt("_ZWrite", 0);
            mat.SetOverrideTag("RenderType", "Transparent");
            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.EnableKeyword("_ALPHABLEND_ON");
            mat.EnableKeyword("_EMISSION");
            mat.SetFloat("_Mode", 2);

            // This sets the base color to black, so it doesnt interfere with our emission colors
            mat.SetColor("_Color", new Color(0, 0, 0, 1f));
            mat.SetColor("_EmissionColor", Color.white);


            // Loop through it, creates a sphere at the specific point.
            for(int i = Math.Max(0, Math.Min(15000, loc.Length - 5000)); i < Math.Min(20000, loc.Length); i++)
            {
                GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                go.transform.position = loc[i];
                go.transform.parent = transform;
                go.name = "" + loc[i];
                go.GetComponent<MeshRenderer>().material = mat;

                go.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", new Color(col[i].r/ 65535.0f,col[i].g / 65535.0f, col[i].b / 65535.0f));

            }

        }

        // Update is called once per frame
        void Update()
        {

        }
        private object[] parseLAS(string filePath)
        {
            // Get path location of the file, you can use this to change the test las file over.
            byte[] bytes = File.ReadAllBytes(filePath);

            // Get the public header from the las file
            // Has all the basic information.
            PublicHeader phb = new PublicHeader(bytes);

            // Load the specific data record using the header
            PointDataRecord[] pdrArr = new PointDataRecord[phb.numPoints];
            Vector3[] vecArr = new Vector3[phb.numPoints];
            Color[] colArr = new Color[phb.numPoints];

            for (int i = 0; i < phb.numPoints; i++)
            {
                pdrArr[i] = new PointDataRecord(bytes, phb, i);
                vecArr[i] = pdrArr[i].loc;
                colArr[i] = pdrArr[i].col;

            }

            // We return an array with the vector locations of the data in the .las file and the color attributed to it.
            return new object[2] { vecArr, colArr };
        }
    }
    class PublicHeader {
        public int pos = 0;
        public UInt16 headerSize;
        public UInt32 pointOffset;
        public UInt32 numRecords;
        public Byte pointDataFormat;
        public UInt16 pointDataLength;
        public UInt32 numPoints;
        public UInt32[] numReturns;
        public Double[] scale;
        public Double[] offset;
        public Double[] max;
        public Double[] min;

        public PublicHeader(byte[] bytes)
        {
            // Current location on the file
            pos = 0;

            // Skip the File Signature
            pos += 4; // Just 32 bit offset

            // Skip the File Source ID
            pos += 2; // 16bit

            // Skip the Global Encoding
            pos += 2; // 16bit

            // Skip the Project ID Bytes
            pos += 4; // Just 32bit
            pos += 2; // 16bit
            pos += 2; // 16bit
            pos += 8; // 8 bytes

            // Skip the Major/Minor
            pos += 1; // 8
            pos += 1; // 8

            // Skip the system identifier and the generating software
            pos += 32; // 32
            pos += 32; // 32

            // Skip the creation day of the year and the file creation year
            pos += 2; // 16
            pos += 2; // 16

            // Grab the header size.
            this.headerSize = BitConverter.ToUInt16(bytes, pos);

            // 16 bites
            pos += 2;

            // Grab the pointOffset, getting the byte blocks from a specific point and moving the offset over.
            this.pointOffset = BitConverter.ToUInt32(bytes, pos);

            pos += 4;

            // Number of variable length records.
            this.numRecords = BitConverter.ToUInt32(bytes, pos);
            pos += 4;

            // Point data format
            // We can read it as a byte which is 8bit because it only takes up one byte.
            pointDataFormat = bytes[pos];
            pos += 1;

            // Get the point length.
            pointDataLength = BitConverter.ToUInt16(bytes, pos);
            pos += 2;

            // Get the number of points.
            numPoints = BitConverter.ToUInt32(bytes, pos);
            pos += 4;

            // Numpoints By return
            numReturns = new uint[] { BitConverter.ToUInt32(bytes, pos), BitConverter.ToUInt32(bytes, pos + 4), BitConverter.ToUInt32(bytes, pos + 8), BitConverter.ToUInt32(bytes, pos + 12), BitConverter.ToUInt32(bytes, pos + 16) };
            pos += 5 * 4;

            // Scale Factor
            scale = new double[] { BitConverter.ToDouble(bytes, pos), BitConverter.ToDouble(bytes, pos + 8), BitConverter.ToDouble(bytes, pos + 16) };
            pos += 3 * 8;

            // Offset
            offset = new double[] { BitConverter.ToDouble(bytes, pos), BitConverter.ToDouble(bytes, pos + 8), BitConverter.ToDouble(bytes, pos + 16) };
            pos += 3 * 8;
            // Max
            max = new double[] { BitConverter.ToDouble(bytes, pos), BitConverter.ToDouble(bytes, pos + 8), BitConverter.ToDouble(bytes, pos + 16) };
            pos += 3 * 8;

            // Min
            min = new double[] { BitConverter.ToDouble(bytes, pos), BitConverter.ToDouble(bytes, pos + 8), BitConverter.ToDouble(bytes, pos + 16) };
            pos += 3 * 8;
        }


    }
    class PointDataRecord
    {
        public Vector3 loc;
        public Color col;
        public UInt16 intensity;
        public Byte classification;

        public PointDataRecord(byte[] bytes, PublicHeader header, int existingPoints)
        {
            int type = header.pointDataFormat;
            // Every format steps by the record length the header declares, extra bytes included.
            int pos = (int)header.pointOffset + existingPoints * header.pointDataLength;

            // Point Format 0
            if (type == 0)
            {
                // Get The Vector Locations
                loc = new Vector3(
                    (((float)BitConverter.ToInt32(bytes, pos)) * (float)header.scale[0] + (float)header.offset[0]),
                    (((float)BitConverter.ToInt32(bytes, pos + 4)) * (float)header.scale[1] + (float)header.offset[1]),
                    (((float)BitConverter.ToInt32(bytes, pos + 8)) * (float)header.scale[2] + (float)header.offset[2]));
                pos += 3 * 4;

                // Intensity
                this.intensity = BitConverter.ToUInt16(bytes, pos);
                pos += 2;
                pos += 1;

                // Classification
                this.classification = bytes[pos];
                pos += 1;
                pos += 1;
                pos += 1;
                pos += 2;
            }
            // Point Format 1
            else if (type == 1)
            {
                loc = new Vector3(
                    (((float)BitConverter.ToInt32(bytes, pos)) * (float)header.scale[0] + (float)header.offset[0]),
                    (((float)BitConverter.ToInt32(bytes, pos + 4)) * (float)header.scale[1] + (float)header.offset[1]),
                    (((float)BitConverter.ToInt32(bytes, pos + 8)) * (float)header.scale[2] + (float)header.offset[2]));
                pos += 3 * 4;

                // Intensity
                this.intensity = BitConverter.ToUInt16(bytes, pos);
                pos += 2;
                pos += 1;

                // Classification
                this.classification = bytes[pos];
                pos += 1;
                pos += 1;
                pos += 1;
                pos += 2;
                pos += 8;
            }
            // Point Format 2
            else if (type == 2)
            {
                loc = new Vector3(
                    (((float)BitConverter.ToInt32(bytes, pos)) * (float)header.scale[0] + (float)header.offset[0]),
                    (((float)BitConverter.ToInt32(bytes, pos + 4)) * (float)header.scale[1] + (float)header.offset[1]),
                    (((float)BitConverter.ToInt32(bytes, pos + 8)) * (float)header.scale[2] + (float)header.offset[2]));
                pos += 3 * 4;

                // Intensity
                this.intensity = BitConverter.ToUInt16(bytes, pos);
                pos += 2;
                pos += 1;

                // Classification
                this.classification = bytes[pos];
                pos += 1;
                pos += 1;
                pos += 1;
                pos += 2;

                // Color
                col = new Color(BitConverter.ToUInt16(bytes, pos), BitConverter.ToUInt16(bytes, pos + 2), BitConverter.ToUInt16(bytes, pos + 4));
                pos += 6;
            }
            // Point Format 3
            else if (type == 3)
            {
                loc = new Vector3(
                    (((float)BitConverter.ToInt32(bytes, pos)) * (float)header.scale[0] + (float)header.offset[0]),
                    (((float)BitConverter.ToInt32(bytes, pos + 4)) * (float)header.scale[1] + (float)header.offset[1]),
                    (((float)BitConverter.ToInt32(bytes, pos + 8)) * (float)header.scale[2] + (float)header.offset[2]));
                pos += 3 * 4;

                // Intensity
                this.intensity = BitConverter.ToUInt16(bytes, pos);
                pos += 2;
                pos += 1;

                // Classification
                this.classification = bytes[pos];
                pos += 1;
                pos += 1;
                pos += 1;
                pos += 2;
                pos += 8;
                col = new Color(BitConverter.ToUInt16(bytes, pos), BitConverter.ToUInt16(bytes, pos + 2), BitConverter.ToUInt16(bytes, pos + 4));
                pos += 6;
            }
            else
            {
                throw new Exception("Unknown point data format");
            }
        }
    }

}
