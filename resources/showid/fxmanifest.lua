fx_version 'cerulean'
game 'gta5'

description 'Show ID, fake ID and badges'

client_script 'client/Solvario.Fivem.ShowId.Client.net.dll'
server_script 'server/Solvario.Fivem.ShowId.Server.net.dll'

files {
    'client/*.dll'
}
