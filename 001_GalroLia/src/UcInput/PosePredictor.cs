using UnityEngine;

namespace UcInput
{
    /**
			* A pose prediction engine based (but not directly proportional) on
			* angular speed. The faster the movements, the farther ahead it predicts to
			* compensate for gyro latency. While still, the prediction remains steady
			* to avoid jitter. The predicted pose is then sent to the Renderer for
			* rendering correctly compensated pose views.
			*/
    public class PosePredictor
    {

        private float predictionTimeS; //!< stored here

        //those are stored here, because of GC
        private Quaternion previousQ;
        private float previousTimestampS;
        private Quaternion deltaQ;
        private Quaternion outQ;


        public PosePredictor(float predictionTimeS)
        {
            this.predictionTimeS = predictionTimeS;


            previousQ = new Quaternion();
            previousTimestampS = 0;
            deltaQ = new Quaternion();
            outQ = new Quaternion();
        }

        public Quaternion getPrediction(Quaternion currentQ, Vector3 gyro, float timestampS)
        {
            // No prediction possible, reset internal data and return current Q
            if (previousTimestampS == 0f)
            {
                previousQ.Set(currentQ.x, currentQ.y, currentQ.z, currentQ.w);
                previousTimestampS = timestampS;
                return currentQ;
            }

            // Calculate axis and length (omega)
            Vector3 axis = gyro.normalized;

            float omega = gyro.magnitude;

            // Ignore drift around the last recognized axis
            if (omega < 0.34906584f /*20 degrees*/)
            {
                outQ.Set(currentQ.x, currentQ.y, currentQ.z, currentQ.w);
                previousQ.Set(currentQ.x, currentQ.y, currentQ.z, currentQ.w);
                return outQ;
            }

            // Calculate the delta from previous sensor update until now
            float deltaT = timestampS - previousTimestampS;


            // Calculate the theta
            float theta = omega * predictionTimeS;

            // Calculate the delta and the delta quaternion
            deltaQ = Quaternion.AngleAxis(theta * Mathf.Rad2Deg, axis);

            // Get the predicted quaternion
            outQ = currentQ * deltaQ;

            // Save for the next frame
            previousQ.Set(currentQ.x, currentQ.y, currentQ.z, currentQ.w);

            // Return the predicted quaternion
            return outQ;
        }
    }
}
