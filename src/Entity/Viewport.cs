/*
 * Holds the view settings: camera position, camera rotation and world rotation about each axis,
 * and zoom. Each property only reads and writes a public field, so code can set either the field
 * or the property and reach the same value. The attributes give each property a description and a
 * category.
 */
using System.ComponentModel;

namespace HyperFractal.Entity
{
    public class Viewport
    {
        /// <summary>
        /// The camera starts at (0, 0, 1.5). The FEscapeIFS constructor moves CameraZ to 4.1 and
        /// Zoom to 4.
        /// </summary>
        public double _cameraX = 0.0;
        public double _cameraY = 0.0;
        public double _cameraZ = 1.5;

        /// <summary>
        /// Camera and world rotations start at zero on every axis.
        /// </summary>
        public double _cameraRotateX = 0;
        public double _cameraRotateY = 0;
        public double _cameraRotateZ = 0;
        
        public double _worldRotateX = 0;
        public double _worldRotateY = 0;
        public double _worldRotateZ = 0;
        
        /// <summary>
        /// Zoom starts at 1.5, the same as the camera's starting Z.
        /// </summary>
        public double _zoom = 1.5;
        
        [DescriptionAttribute("X-Position"), Category("Look At")]
        public double CameraX { get { return _cameraX; } set { _cameraX = value; } }
        
        [DescriptionAttribute("Y-Position"), Category("Look At")]
        public double CameraY { get { return _cameraY; } set { _cameraY = value; } }
        
        [DescriptionAttribute("Z-Position"), Category("Look At")]
        public double CameraZ { get { return _cameraZ; } set { _cameraZ = value; } }
        
        [DescriptionAttribute("Rotate over X-axis in degree"), Category("Camera Rotation")]
        public double CameraRotateX { get { return _cameraRotateX; } set { _cameraRotateX = value; } }
        
        [DescriptionAttribute("Rotate over Y-axis in degree"), Category("Camera Rotation")]
        public double CameraRotateY { get { return _cameraRotateY; } set { _cameraRotateY = value; } }
        
        [DescriptionAttribute("Rotate over Z-axis in degree"), Category("Camera Rotation")]
        public double CameraRotateZ { get { return _cameraRotateZ; } set { _cameraRotateZ = value; } }
        
        [DescriptionAttribute("Rotate over X-axis in degree"), Category("World")]
        public double WorldRotateX { get { return _worldRotateX; } set { _worldRotateX = value; } }
        
        [DescriptionAttribute("Rotate over Y-axis in degree"), Category("World")]
        public double WorldRotateY { get { return _worldRotateY; } set { _worldRotateY = value; } }
        
        [DescriptionAttribute("Rotate over Z-axis in degree"), Category("World")]
        public double WorldRotateZ { get { return _worldRotateZ; } set { _worldRotateZ = value; } }
        
        [DescriptionAttribute("Zoom factor (0.1 more zoomed than 10)"), Category("Camera")]
        public double Zoom { get { return _zoom; } set { _zoom = value; } }
    }
}
