public enum ObjectLayer
{
    Terrain = 8,                // player car farther than default
    PlayerCar,                  // player car between NPC car and terrain
    Reflection,                 // reflection camera affected layer
    NPCCar,                     // npc behind player car
    Col_Track,                  // track collider layer
    Col_Terrain                 // terrain collider layer
}
