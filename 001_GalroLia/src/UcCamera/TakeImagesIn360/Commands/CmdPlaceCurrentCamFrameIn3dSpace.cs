/*
 * Undoable command that freezes the current AR background frame into a semi-transparent copy in
 * the scene and records that copy as a 3D model node of a slide. Doing it builds the object from
 * the background's mesh, transform and current texture, and parents it under the slide's scene
 * object. It then writes the frame as a jpg, copies a textured-shape obj/mtl pair next to it, zips
 * them and adds a node that points to the result. Undo removes that node and destroys the object;
 * each redo builds a new object and a new set of files.
 */
using System;
using Ionic.Zip;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UcCamera.util;

namespace UcCamera.TakeImagesIn360.Commands
{
    public class CmdPlaceCurrentCamFrameIn3dSpace : UndoRedoCommand
    {
        private FileX projectFolder = null;
        private Slide currentSlide =null;
        private GameObject createdGo;
        private Node createdNode;

        public CmdPlaceCurrentCamFrameIn3dSpace(Slide currentSlide , FileX projectFolder)
        {
            this.currentSlide = currentSlide;
            this.projectFolder = projectFolder;
        }

        public bool _doOrRedo()
        {
            // createdGo must be set before new3dImagePlaneFor runs, because that method reads the
            // texture from this field, not from its parameter.
            createdGo = placeCurrentCamFrameIn3dSpace();
            currentSlide.createdSlideObject.aEx_addChild(createdGo); 
            

            new3dImagePlaneFor(createdGo, (Node newNode) => {
                createdNode = newNode;
                currentSlide.nodes.Add(newNode);
            });
            return true;
        }

        /// <summary>
        /// Files go into the project folder's s&lt;sId&gt; folder. A 2dTemp folder holds t_0.jpg,
        /// model.obj and modelmaterial.mtl, and a zip target named 2d_ plus the current UTC tick
        /// count sits beside it. The jpg is then moved up and renamed after that target. The node
        /// takes its transform from g and is handed out through onNodeCreated only after every file
        /// step has passed.
        /// </summary>
        private void new3dImagePlaneFor(GameObject g, Action<Node> onNodeCreated)
        {
           
            Node node3d = new Node();
            node3d.type = "3dModel";
            node3d.SetUnityPosition(g.transform.position);
            node3d.setUnityRotation(g.transform.rotation); 
            node3d.setUnityScale( g.transform.localScale);

            Texture2D frame2dTexture = createdGo.GetComponent<Renderer>().material.mainTexture as Texture2D;

            FileX model_root_folder = projectFolder.getChild("s"+currentSlide.sId, true).getChild("2dTemp", true);
            FileX jpgFile_in_model_root_folder = model_root_folder.getChild("t_0.jpg",true);

            IO.saveTextureAsJpg(frame2dTexture, jpgFile_in_model_root_folder);

            copyFromStreamingAssetsTexturedShapesToFile(model_root_folder, "model.obj");
            copyFromStreamingAssetsTexturedShapesToFile(model_root_folder, "modelmaterial.mtl");

            //we need to move jpg, obj and .mtl into one  folder : parent
            FileX parentFolderWith_jpg_obj_mtl = model_root_folder.parentDir.getChild("2d_" + DateTime.UtcNow.Ticks, true);

            // A failed zip throws before onNodeCreated runs, so the slide gets no node, even
            // though createdGo is already parented under the slide object.
            if (!ZipHelper.zipFolder(model_root_folder, parentFolderWith_jpg_obj_mtl, CompressionMethod.Deflate))
            {
                throw new Exception("Could not create zip file of new added 2d image plane");
            }

            node3d.localSrc = parentFolderWith_jpg_obj_mtl;
            node3d.storedOnServer = true;
            node3d.objFileName = "model";
            node3d.mtlFileName = "modelmaterial.mtl";
            node3d.texSide = 2;
            // The hash is taken over the zip target, not over the separate jpg.
            node3d.md5hash = parentFolderWith_jpg_obj_mtl.getMd5HashString();
            node3d.modelGUID = Node.generateNewNodeId();

            //move jpg to upper folder
            jpgFile_in_model_root_folder.moveTo(parentFolderWith_jpg_obj_mtl.parentDir.getChild(jpgFile_in_model_root_folder.getFileName(), false));
            // The photo's name reuses the target's stem: a target named 2d_12345 gives
            // 2d_12345.jpg, so the attached photo and the model archive share a name.
            string targePhotoName = parentFolderWith_jpg_obj_mtl.GetFileNameWithoutExtension() + ".jpg";
            jpgFile_in_model_root_folder.renameFile(targePhotoName);

            node3d.command = new HoloCommand();
            node3d.command.name = "attachFile";
            node3d.command.value = new HoloCommandValue();
            node3d.command.value.fileType = "jpg";
            node3d.command.value.fileName = targePhotoName;
            node3d.command.value.localSrc = jpgFile_in_model_root_folder;

            onNodeCreated(node3d);
        }

        private static FileX copyFromStreamingAssetsTexturedShapesToFile(FileX folder, string name)
        {
            byte[] b3Dobj = IO.readFileFromStreamingAssets("3dModels/TexturedShapes/" + name);
             FileX file3Dobj = folder.getChild(name, true);
            IO.saveToFile(file3Dobj, b3Dobj);
            return file3Dobj;
        }

        /// <summary>
        /// Only the node added by the last do or redo is removed, and the files written by
        /// new3dImagePlaneFor are left untouched. The return value is whatever destroying the
        /// created object reports.
        /// </summary>
        public bool _undo()
        {
            if (createdNode != null)
            {
                currentSlide.nodes.Remove(createdNode);
                createdNode = null;
            }
            return createdGo.aEx_destroy();
        }


        /// <summary>
        /// Throws when no ARBackground exists. toTexture2d returns the background's own instance
        /// when the texture already is a Texture2D, and converts a WebCamTexture. alpha sets the
        /// copy's material alpha and is 0.8 by default.
        /// </summary>
        private static GameObject placeCurrentCamFrameIn3dSpace(float alpha = 0.8f)
        {
            ARBackground arBg = ARBackground.instance(false);
            if (arBg == null)
            {
                throw new Exception("ArBg not found in scene");
            }
            GameObject arBgGo = arBg.gameObject;

            Texture2D texture = TakePhotoHelper.toTexture2d(arBg.getBackgroundTexture());


            GameObject createdGo = new GameObject("Copy");
            createdGo.transform.position = arBgGo.transform.position;
            createdGo.transform.rotation = arBgGo.transform.rotation;
            createdGo.transform.localScale = arBgGo.transform.localScale;

            CopyCloneHelper.cloneComponent<MeshFilter>(createdGo, arBgGo.GetComponent<MeshFilter>());

            MeshRenderer createdMeshRen = createdGo.aEx_GetOrAddComponent<MeshRenderer>();
            createdMeshRen.aEx_setShader("Unlit/UnlitTextureWithColor");
            createdMeshRen.material.mainTexture = texture;

            createdMeshRen.material.color = createdMeshRen.material.color.withAlpha(alpha);


            return createdGo;
        }

   

    }
}
