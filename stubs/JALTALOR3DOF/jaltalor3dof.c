/* Stand-in for the 3-DOF platform host driver (JALTALOR3DOF_HOSTDRIVER): keeps the commands, motion and rumble it receives; jd_* lets tests set it up and read it back. */
#include <stdlib.h>
#include <string.h>

static int startCode = 2, readyAfter = 1, started, commands, lastCommand = -1, rumble = -1, rumbleMode, closed, motionCount;
static float motion[5] = {0.5f, 0.5f, 0.5f, 0.5f, 0.5f}, rumbleIntensity, rumbleFreq, speed, acc;

void jd_reset(int code, int commandsUntilReady)
{
    startCode = code; readyAfter = commandsUntilReady; started = commands = closed = motionCount = 0;
    lastCommand = rumble = -1; rumbleIntensity = rumbleFreq = speed = acc = 0; rumbleMode = 0;
    for (int i = 0; i < 5; i++) motion[i] = 0.5f;
}
int jd_commands(void) { return commands; }
int jd_lastCommand(void) { return lastCommand; }
int jd_motionCount(void) { return motionCount; }
float jd_motion(int i) { return i >= 0 && i < 5 ? motion[i] : 0; }
int jd_rumble(void) { return rumble; }
int jd_closed(void) { return closed; }

int start_JALTALOR3DOF(void) { started = startCode > 0; closed = 0; return startCode; }
void sendCommand_JALTALOR3DOF(int command, int platformId) { (void)platformId; commands++; lastCommand = command; }
void updateMotionParameters_JALTALOR3DOF(int opt, int type, float s, float a, int id) { (void)opt; (void)type; (void)id; speed = s; acc = a; }
void updateMotion_JALTALOR3DOF(float fp, float lp, float x, float y, float z)
{
    float v[5] = {fp, lp, x, y, z};
    memcpy(motion, v, sizeof v); motionCount++;
}
void updateRumble_JALTALOR3DOF(int mode, float freq, float intensity) { rumbleMode = mode; rumbleFreq = freq; rumbleIntensity = intensity; }
void playRumble_JALTALOR3DOF(int number, float intensity) { rumble = number; rumbleIntensity = intensity; }
void stopRumble_JALTALOR3DOF(void) { rumble = -1; rumbleIntensity = 0; }
float getBaseSpeed_JALTALOR3DOF(int p) { (void)p; return speed; }
float getBaseAccelerationCurve_JALTALOR3DOF(int p) { (void)p; return acc; }
float getAxisPosition_JALTALOR3DOF(int axis, int p) { (void)p; return axis == 0 || axis == 1 ? (motion[axis] * 2 - 1) * 1000 : 0; }
int getMotionType_JALTALOR3DOF(int p) { (void)p; return 0; }
float getRumbleFreq_JALTALOR3DOF(int p) { (void)p; return rumbleFreq; }
float getRumbleIntensity_JALTALOR3DOF(int p) { (void)p; return rumbleIntensity; }
int getRumbleMode_JALTALOR3DOF(int p) { (void)p; return rumbleMode; }
/* -1: no platform (not started or start refused), 0: connected not ready, 1: ready once enough start commands arrived (never if readyAfter < 0). */
int getStatus_JALTALOR3DOF(int p)
{
    (void)p;
    if (!started || closed) return -1;
    return readyAfter >= 0 && commands >= readyAfter ? 1 : 0;
}
int getOptimizationType_JALTALOR3DOF(int p) { (void)p; return 0; }
int close_JALTALOR3DOF(void) { closed = 1; started = 0; return 1; }
char *getLastCommError_JALTALOR3DOF(void) { return strdup(started ? "" : "platform not started"); }
