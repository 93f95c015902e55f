fx_version 'cerulean'
game 'gta5'

description 'Character framework: users, characters, settings, area of patrol'

client_script 'client/Core.Framework.Client.net.dll'
server_script 'server/Core.Framework.Server.net.dll'

files {
    'client/*.dll',
    'spawnLocations.json'
}
